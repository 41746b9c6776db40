/*
 * Restores a user's data from an archive holding two scope files: a plain UTF-8 JSON user scope
 * and a Jahrgang scope that is decrypted with a key derived from the password. Both files are
 * parsed before any change is made. Within one transaction, the user's KP rasters, Textbausteine
 * and Jahrgaenge are then deleted and replaced through the mappers.
 */
using System.IO.Compression;
using System.Text;

using PriraRen.Data.Tools;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Mapping;

using Newtonsoft.Json;

namespace PriraRen.Server.Backup.Drivers;

public class ScopeRestoreDriver : IRestoreDriver
{
    private readonly IApplicationDbContext _context;

    public ScopeRestoreDriver(IApplicationDbContext context)
    {
        _context = context;
    }

    public bool CanRestore(ZipArchive archive)
    {
        // Both scope entries must exist at their exact configured paths; one alone is not enough.
        return archive.GetEntry(FzConfig.BenutzerScopeFilename) != null && archive.GetEntry(FzConfig.JahrgangScopeFilename) != null;
    }

    public async Task Restore(ZipArchive archive, string password)
    {
        // Single throws unless exactly one Benutzer is tracked locally.
        Benutzer benutzer = _context.Benutzers.Local.Single();

        using var stream = archive.GetEntry(FzConfig.BenutzerScopeFilename)!.Open();
        using var reader = new StreamReader(stream, Encoding.UTF8);
        BenutzerScope benutzerScope = JsonConvert.DeserializeObject<BenutzerScope>(reader.ReadToEnd(), new JsonSerializerSettings { ContractResolver = new BackupJsonContractResolver() })!;
        ContentModel.Benutzer migratedBenutzer = benutzerScope.Benutzers.Single();

        using var jahrgangStream = archive.GetEntry(FzConfig.JahrgangScopeFilename)!.Open();
        using var jahrgangMemoryStream = new MemoryStream();
        // The whole encrypted entry is buffered in memory because decryption takes a byte array.
        jahrgangStream.CopyTo(jahrgangMemoryStream);

        // Any exception from decryption or parsing is thrown before the transaction starts, so
        // existing data stays in place.
        JahrgangScopeDto jahrgangScope = JsonConvert.DeserializeObject<JahrgangScopeDto>(StringEncryptionHelper.Decrypt(jahrgangMemoryStream.ToArray(), FzConfig.GetBase64String(password)), new JsonSerializerSettings { ContractResolver = new BackupJsonContractResolver() })!;

        using var transaction = _context.Database.BeginTransaction();
        try
        {
            _context.BenutzerKPRasters.RemoveRange(_context.BenutzerKPRasters.Where(r => r.BesitzerId == benutzer.Id));
            _context.BenutzerTextbausteine.RemoveRange(_context.BenutzerTextbausteine.Where(r => r.BesitzerId == benutzer.Id));

            List<Guid> jahrgaengeToRemoveIds = _context.Jahrgaenge.Where(j => j.BesitzerId == benutzer.Id).Select(j => j.Id).ToList();

            foreach (Guid id in jahrgaengeToRemoveIds)
            {
                // Reuses a tracked instance when present, otherwise attaches an Id-only stub so
                // the row can be deleted without loading it.
                JahrgangContainer? jahrgangContainer = _context.Jahrgaenge.Local.SingleOrDefault(j => j.Id == id);

                if (jahrgangContainer == null)
                {
                    jahrgangContainer = new JahrgangContainer(benutzer, String.Empty, String.Empty) { Id = id };
                    _context.Jahrgaenge.Attach(jahrgangContainer);
                }

                _context.Jahrgaenge.Remove(jahrgangContainer);
            }

            // Deletions are written before new rows are added, so restored records with the same
            // Ids don't collide with the removed ones.
            _context.SaveChanges();

            // Unlike the realm driver, the customer number is copied even when it is null.
            benutzer.Kundennummer = migratedBenutzer.Kundennummer;
            benutzer.ActiveJahrgangId = migratedBenutzer.ActiveJahrgangId;

            BenutzerMapper.AddBenutzerKPRastersFromScope(_context, benutzerScope);
            BenutzerMapper.AddBenutzerTextbausteineFromScope(_context, benutzerScope);
            JahrgangMapper.AddFromScope(_context, jahrgangScope);

            _context.SaveChanges();

            await transaction.CommitAsync();
        }
        catch (Exception)
        {
            // Any failure, including one from the mappers or SaveChanges, also undoes the
            // deletions before the exception is rethrown.
            await transaction.RollbackAsync();
            throw;
        }
    }
}
