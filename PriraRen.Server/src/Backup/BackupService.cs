using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using PriraRen.Data.Tools;
using PriraRen.Server.Backup.Drivers;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Mapping;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace PriraRen.Server.Backup;

public class BackupService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IEnumerable<IRestoreDriver> _drivers;
    private readonly IApplicationDbContext _context;
    private readonly LizenzService _lizenzService;

    public BackupService(IServiceProvider serviceProvider,
        IApplicationDbContext context,
        LizenzService lizenzService)
    {
        _serviceProvider = serviceProvider;
        _drivers = serviceProvider.GetServices<IRestoreDriver>();
        _context = context;
        _lizenzService = lizenzService;
    }


    /// <summary>
    /// Erstellt eine Sicherungsdatei für den angegebenen Benutzer und gibt diese als Datenstrom zurück.
    /// </summary>
    /// <param name="user">Der Benutzer, für den die Sicherung erstellt werden soll.</param>
    /// <returns>Eine <see cref="Stream"/>, die die Sicherungsdatei repräsentiert.</returns>
    public Stream CreateBackup(Benutzer user)
    {
        List<Guid> zeugnissatzIds;

        using (var scope = _serviceProvider.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();

            var benutzer = context.Benutzers
                .Include(b => b.BenutzerKPRasters)
                .Include(b => b.BenutzerTextbausteins)
                .First(b => b.Id == user.Id);

            // This second query only loads Jahrgaenge and Zeugnissaetze into the tracked benutzer
            // instance. The result is discarded on purpose because the change tracker fills in the
            // navigations.
            _ = context.Benutzers
                .Include(b => b.Jahrgaenge)
                .ThenInclude(j => j.Zeugnissaetze)
                .First(b => b.Id == user.Id);

            zeugnissatzIds = benutzer.Jahrgaenge
                .SelectMany(j => j.Zeugnissaetze)
                .Select(zs => zs.Id)
                .ToList();

            // The same pattern applies here: Zeugnisse and Schueler are loaded into the tracked
            // Zeugnissaetze, so the serialisation below sees them without a single very large
            // include chain.
            _ = context.Zeugnissaetze
                .Where(zs => zeugnissatzIds.Contains(zs.Id))
                .Include(zs => zs.Zeugnisse)
                .ThenInclude(z => z.Schueler)
                .ToList();

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new BackupJsonContractResolver()
            };

            var benutzerJson = JsonConvert.SerializeObject(benutzer.ToScopeIncludeKPRasterAndTextbausteine(), Formatting.Indented, jsonSerializerSettings);
            var jahrgangJson = JsonConvert.SerializeObject(benutzer.Jahrgaenge.ToScopeIncludeZeugnisse(), Formatting.Indented, jsonSerializerSettings);

            // The stream is not disposed here because the caller owns it. The zip uses leaveOpen
            // true so the archive can be closed and the stream still returned.
            var memoryStream = new MemoryStream();
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                using (var benutzerStream = archive.CreateEntry(
                    FzConfig.BenutzerScopeFilename)
                    .Open())
                { 
                    var contentBytes = System.Text.Encoding.UTF8.GetBytes(benutzerJson);
                    benutzerStream.Write(contentBytes, 0, contentBytes.Length);
                }

                using (var jahrgangStream = archive.CreateEntry(
                    FzConfig.JahrgangScopeFilename)
                    .Open())
                {
                    // Only the year-group data is encrypted with the user's key. The user scope is
                    // written as plain UTF-8. EncryptionKey must be set, otherwise the call fails.
                    var contentBytes = StringEncryptionHelper.Encrypt(jahrgangJson, user.EncryptionKey!, 1);
                    jahrgangStream.Write(contentBytes, 0, contentBytes.Length);
                }
            }

            // The position is left at the end after writing, so a caller must seek to 0 before
            // reading.
            return memoryStream;
        }
    }

    /// <summary>
    /// Verarbeitet das Wiederherstellen einer Sicherung aus einem Stream.
    /// </summary>
    /// <param name="stream">Der Stream, der die Sicherungsdaten enthält.</param>
    /// <param name="password">Das Passwort zur Entschlüsselung der Sicherung.</param>
    /// <param name="benutzer">Der Benutzer, für den die Sicherung wiederhergestellt werden soll.</param>
    /// <returns>Ein Task, das den asynchronen Vorgang repräsentiert.</returns>  
    public async Task RestoreBackup(Stream stream, string password, Benutzer benutzer)
    {
        try
        {
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read);

            // The first driver that recognises the archive format restores it. After that,
            // licences are fetched for every Jahrgang the user owns.
            foreach (var driver in _drivers)
            {
                if (driver.CanRestore(archive))
                {
                    await driver.Restore(archive, password);
                    List<JahrgangContainer> jahrgaenge = [.. _context.Jahrgaenge.Where(j => j.BesitzerId == benutzer.Id)];
                    foreach (var jahrgang in jahrgaenge)
                    {
                        await _lizenzService.GetLicense(jahrgang.Kundennummer);
                    }
                    return;
                }
            }

            // No registered driver accepted the archive.
            throw new ZipException("Unbekanntes Archiv-Format");
        }
        catch (Exception ex) when (ex is CryptographicException or Newtonsoft.Json.JsonException)
        {
            // A wrong password shows up as a CryptographicException from the driver, or, when the
            // wrong key happens to give valid padding, as unreadable JSON; both are passed on as a
            // PasswordException.
            throw new PasswordException(ex);
        }
    }
}
