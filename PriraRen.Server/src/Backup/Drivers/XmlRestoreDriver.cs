using System.IO.Compression;

using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Transfer.Import;
using PriraRen.Server.Transfer.ImportTextbausteine;
using PriraRen.Server.Transfer.Xml;

namespace PriraRen.Server.Backup.Drivers;

/// <summary>
/// Restores legacy XML-era backups: per school year Name.xml/.fxml/.sxml at the archive root,
/// latest.txt naming the active year, Properties.xml with the customer number and the text
/// snippets under Textbausteine.
/// </summary>
public class XmlRestoreDriver : IRestoreDriver
{
    private readonly IApplicationDbContext _context;
    private readonly ImportService _importService;
    private readonly ImportTextbausteineService _importTextbausteineService;
    private readonly LizenzService _lizenzService;

    public XmlRestoreDriver(IApplicationDbContext context, ImportService importService,
        ImportTextbausteineService importTextbausteineService, LizenzService lizenzService)
    {
        _context = context;
        _importService = importService;
        _importTextbausteineService = importTextbausteineService;
        _lizenzService = lizenzService;
    }

    public bool CanRestore(ZipArchive archive)
    {
        return archive.Entries.Any(entry => Path.GetExtension(entry.Name) == ".sxml");
    }

    public async Task Restore(ZipArchive archive, string password)
    {
        // Expects exactly one user already tracked by the context.
        Benutzer benutzer = _context.Benutzers.Local.Single();

        // The customer number of the backup; without Properties.xml the current one stays.
        string? kundennummer = benutzer.Kundennummer;
        var propertiesEntry = archive.Entries.FirstOrDefault(e => e.Name.Equals("Properties.xml", StringComparison.OrdinalIgnoreCase));
        if (propertiesEntry != null)
        {
            using var reader = new StreamReader(propertiesEntry.Open());
            kundennummer = RenvodorXmlReader.ReadPropertiesXml(new StringReader(reader.ReadToEnd())).Kundennummer ?? kundennummer;
        }

        // The conversion needs the licence of the customer number (header licences included)
        // before any data is touched.
        if (kundennummer != null)
        {
            await _lizenzService.GetLicense(kundennummer);
        }

        using var transaction = _context.Database.BeginTransaction();
        try
        {
            _context.BenutzerKPRasters.RemoveRange(_context.BenutzerKPRasters.Where(r => r.BesitzerId == benutzer.Id));
            _context.BenutzerTextbausteine.RemoveRange(_context.BenutzerTextbausteine.Where(r => r.BesitzerId == benutzer.Id));
            _context.Jahrgaenge.RemoveRange(_context.Jahrgaenge.Where(j => j.BesitzerId == benutzer.Id));
            _context.SaveChanges();

            benutzer.Kundennummer = kundennummer;

            _importService.ImportMigration(archive, FzConfig.GetBase64String(password), benutzer);
            _importTextbausteineService.ImportTextbausteineFromMigration(benutzer, archive);

            _context.SaveChanges();

            await transaction.CommitAsync();
        }
        catch (Exception)
        {
            await transaction.RollbackAsync();
            throw;
        }
    }
}
