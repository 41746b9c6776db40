/*
 * Holds the predefined verbal assessment texts, loaded once by
 * VerbalbeurteilungCollection.LoadTextbausteine when the service is built and read through
 * Textbausteine.
 */
using PriraRen.Server.Verbalbeurteilung;

namespace PriraRen.Server.Service;



public class VorgegebeneVerbalbeurteilungenService
{
    ILogger<VorgegebeneVerbalbeurteilungenService> _logger;
    public VerbalbeurteilungCollection Textbausteine { get; private set; }

    public VorgegebeneVerbalbeurteilungenService(ILogger<VorgegebeneVerbalbeurteilungenService> logger)
    {
        _logger = logger;
        Textbausteine = VerbalbeurteilungCollection.LoadTextbausteine();
    }
}
