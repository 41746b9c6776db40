/*
 * Serves the predefined collection of verbal assessment texts to authorized clients.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.Service;
using PriraRen.Server.Verbalbeurteilung;
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class VerbalbeurteilungenController : ControllerBase
    {
        private readonly ILogger<VerbalbeurteilungenController> _logger;
        private readonly VorgegebeneVerbalbeurteilungenService _vorgegebeneVerbalbeurteilungenService;
        
        public VerbalbeurteilungenController(ILogger<VerbalbeurteilungenController> logger,
            VorgegebeneVerbalbeurteilungenService vorgegebeneVerbalbeurteilungenService)
        {
            _logger = logger;
            _vorgegebeneVerbalbeurteilungenService = vorgegebeneVerbalbeurteilungenService;
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("get")]
        public VerbalbeurteilungCollection Get()
        {
            _logger.LogInformation("Get");

            try
            {
                // Returns the service's Textbausteine collection as it is. Any exception is logged
                // with only its stack trace and answered with an empty collection instead of an
                // error status.
                return _vorgegebeneVerbalbeurteilungenService.Textbausteine;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.StackTrace);
                return new VerbalbeurteilungCollection();
            }
        }
    }
}
