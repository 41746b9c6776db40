/*
 * Restores a user's data from an archive that holds a .realm database by sending that file to an
 * external converter service and importing the converted result. The converter's reply is parsed
 * into a user scope and a Jahrgang scope. Inside one database transaction, the user's existing KP
 * rasters, Textbausteine and Jahrgaenge are deleted and the converted records are added through
 * the mappers. The user being restored must already be the only Benutzer tracked by the context.
 */
using System.IO.Compression;
using System.Net.Http.Headers;

using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Mapping;
using PriraRen.Server.Service;

using ICSharpCode.SharpZipLib.Tar;

using Microsoft.AspNetCore.WebUtilities;

using Newtonsoft.Json;

namespace PriraRen.Server.Backup.Drivers;

public class RealmRestoreDriver : IRestoreDriver
{
    private readonly IApplicationDbContext _context;

    public RealmRestoreDriver(IApplicationDbContext context)
    {
        _context = context;
    }

    public bool CanRestore(ZipArchive archive)
    {
        // Matches by suffix on the full path, so a .realm file inside a folder of the archive also
        // qualifies.
        return archive.Entries.Where(entry => entry.FullName.EndsWith(".realm")).Any();
    }

    public async Task Restore(ZipArchive archive, string password)
    {
        // Single throws unless exactly one Benutzer is tracked locally, so the caller must have
        // loaded the target user into this context first.
        Benutzer benutzer = _context.Benutzers.Local.Single();

        // When several entries end with .realm, only the first in archive order is sent.
        using var stream = archive.Entries.Where(entry => entry.FullName.EndsWith(".realm")).First().Open();
        using MultipartFormDataContent formDataContent = new MultipartFormDataContent();
        string base64String = FzConfig.GetBase64String(password);

        StreamContent fileContent = new StreamContent(stream);
        fileContent.Headers.Add("Content-Type", "application/octet-stream");
        fileContent.Headers.Add("Content-Disposition", "form-data; name=\"file\"; filename=\"benutzer.realm\"");
        fileContent.Headers.Add("encryptionKey", base64String);

        formDataContent.Add(fileContent, "file", "benutzer.realm");
        // The derived key is sent both as a header of the file part and as a header of the whole
        // multipart body.
        formDataContent.Headers.Add("encryptionKey", base64String);

        Dictionary<string, string?> queryParameters = new Dictionary<string, string?>
        {
            {"kundennummer", benutzer.Kundennummer }
        };

        // Resolving "migrate-benutzerdb" against the configured URL follows Uri rules, so the
        // base's last path segment is replaced unless that URL ends with a slash; the customer
        // number travels as a query parameter.
        HttpResponseMessage response = await HttpService.Instance.HttpClient.PostAsync(QueryHelpers.AddQueryString(new Uri(new Uri(FzConfig.RealmConverterUrl), "migrate-benutzerdb").ToString(), queryParameters), formDataContent);       
        
        try {
            response.EnsureSuccessStatusCode();
            // The body is a JSON string literal whose value is itself JSON, so it is deserialized
            // twice: first to a string, then to Benutzerkonto.
            string migratedBenutzerScopeJsonString = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync())!;
            Benutzerkonto migratedBenutzerScope = JsonConvert.DeserializeObject<Benutzerkonto>(migratedBenutzerScopeJsonString, new JsonSerializerSettings { ContractResolver = new BackupJsonContractResolver() })!;

            BenutzerScope benutzerScope = migratedBenutzerScope.BenutzerScope;
            ContentModel.Benutzer migratedBenutzer = benutzerScope.Benutzers.Single();

            using var transaction = _context.Database.BeginTransaction();
            try
            {
                _context.BenutzerKPRasters.RemoveRange(_context.BenutzerKPRasters.Where(r => r.BesitzerId == benutzer.Id));
                _context.BenutzerTextbausteine.RemoveRange(_context.BenutzerTextbausteine.Where(r => r.BesitzerId == benutzer.Id));

                List<Guid> jahrgaengeToRemoveIds = _context.Jahrgaenge.Where(j => j.BesitzerId == benutzer.Id).Select(j => j.Id).ToList();

                foreach (Guid id in jahrgaengeToRemoveIds)
                {
                    // Reusing an already tracked instance avoids attaching a second object with
                    // the same key, which the change tracker rejects; otherwise a stub carrying
                    // only the Id is attached so the row can be deleted without loading it.
                    JahrgangContainer? jahrgangContainer = _context.Jahrgaenge.Local.SingleOrDefault(j => j.Id == id);

                    if (jahrgangContainer == null)
                    {
                        jahrgangContainer = new JahrgangContainer(benutzer, String.Empty, String.Empty) { Id = id };
                        _context.Jahrgaenge.Attach(jahrgangContainer);
                    }

                    _context.Jahrgaenge.Remove(jahrgangContainer);
                }

                // Flushes the deletions before any rows are added, so a restored record reusing a
                // removed record's Id is inserted only after the old row is gone.
                _context.SaveChanges();

                // A null customer number from the converter keeps the current one.
                benutzer.Kundennummer = migratedBenutzer.Kundennummer ?? benutzer.Kundennummer;
                benutzer.ActiveJahrgangId = migratedBenutzer.ActiveJahrgangId;

                BenutzerMapper.AddBenutzerKPRastersFromScope(_context, benutzerScope);
                BenutzerMapper.AddBenutzerTextbausteineFromScope(_context, benutzerScope);
                JahrgangMapper.AddFromScope(_context, migratedBenutzerScope.JahrgangScope);

                _context.SaveChanges();

                await transaction.CommitAsync();
            } catch(Exception) {
                await transaction.RollbackAsync();
                throw;
            }
        }
        catch (HttpRequestException exception)
        {
            // Only HTTP errors raised inside the outer try, such as a non-success status from
            // EnsureSuccessStatusCode, are reported as a password error; a failure of PostAsync
            // itself propagates unchanged.
            throw new PasswordException(exception);
        }
    }
}
