/*
 * Turns transfer and migration archives of report data into Jahrgang containers and stores the
 * related records through IApplicationDbContext. A transfer archive first arrives by PIN download
 * or by upload and is stored as a TransferFile owned by the user. ImportCheckPassword later checks
 * the password hash in the archive metadata, converts the content with ConvertJahrgang and deletes
 * the TransferFile. ImportMigration converts every Jahrgang in a migration archive directly, saves
 * each one and then seeds Hessen competence grids. ConvertJahrgang builds Zeugnissätze, Schüler
 * and Zeugnisse in memory, hands each Zeugnis to ConvertToZeugnis and branches per Bundesland on
 * extension data.
 */
using AutoMapper;
using PriraRen.Data.ContentModel;
using PriraRen.Data.Tools;
using PriraRen.DataXml;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Config;
using PriraRen.Server.Dto;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Hooks;
using PriraRen.Server.Jahrgang.Weiterfuehren;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Mapping;
using PriraRen.Server.Tools;
using PriraRen.Server.Transfer.Xml;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.IO.Compression;

namespace PriraRen.Server.Transfer.Import
{
    /// <summary>
    /// Every method writes through the one injected context. A SaveChanges in any method therefore
    /// also persists whatever else is pending on that context, not only the method's own additions
    /// and removals.
    /// </summary>
    public class ImportService
    {
        /// <summary>
        /// Receives the user-facing download errors at information level and the JSON parse
        /// failures from Hessen report data at error level.
        /// </summary>
        private readonly ILogger<ImportService> _logger;
        /// <summary>
        /// Source of Jahrgaenge, TransferFiles, Zeugnissaetze, Benutzers and Schullizenzen. The
        /// scope branch of ConvertJahrgang maps into its own separately created context instead of
        /// this one.
        /// </summary>
        private readonly IApplicationDbContext _context;
        /// <summary>
        /// Used only in ImportCheckPassword, to fetch the license for the Kundennummer named in the
        /// archive. The call is awaited, but its result is not kept.
        /// </summary>
        private readonly LizenzService _lizenzService;

        /// <summary>
        /// Stores the three collaborators as given, without checks. A null argument only surfaces
        /// when a method first dereferences it.
        /// </summary>
        public ImportService(ILogger<ImportService> logger, IApplicationDbContext context, LizenzService lizenzService)
        {
            _logger = logger;
            _context = context;
            _lizenzService = lizenzService;
        }

        /// <summary>
        /// Downloads the archive for a customer number and PIN, stores the raw bytes as a
        /// TransferFile owned by benutzer and returns that saved entity. The name is the Title from
        /// the Jahrgang.xml metadata, or else a fresh GUID followed by .fzt. Only HTTP and web
        /// errors are turned into ClientException. If the download is not a readable zip,
        /// ZipArchive throws, and that exception leaves the method unchanged. Although the return
        /// type is nullable, every path either returns the entity or throws.
        /// </summary>
        public async Task<TransferFile?> ImportFileFromInternet(string pin, Benutzer benutzer, string kundennummer)
        {
            try
            {
                // FzConfig.TransferDownloadUrl is a composite format string: {0} receives
                // kundennummer and {1} the pin. Both are inserted verbatim without URL encoding,
                // so they must already be in the form the server expects.
                var url = string.Format(FzConfig.TransferDownloadUrl, kundennummer, pin);

                // A new client is created per call and disposed at method end. GetByteArrayAsync
                // throws HttpRequestException for a non-success status code, which the first catch
                // below handles.
                using var httpClient = new HttpClient();
                var fileBytes = await httpClient.GetByteArrayAsync(url);

                // The whole download is held in memory. The same byte array is read as a zip here
                // and also stored unchanged in TransferData, so the stored file is exactly what
                // the server sent.
                using var ms = new MemoryStream(fileBytes);
                using var archive = new ZipArchive(ms, ZipArchiveMode.Read);

                // Only the metadata entry named Jahrgang.xml is read. When it is missing, meta is
                // null and the GUID-based file name below is used instead.
                var meta = ZipHelper.GetMetaData(archive, "Jahrgang.xml");

                TransferFile transferFile = new()
                {
                    BesitzerId = benutzer.Id,
                    TransferData = fileBytes,
                    FileName = meta?.Title ?? (Guid.NewGuid().ToString() + ".fzt")
                };
                // Add followed by SaveChanges persists the entity at once, so a later request can
                // find it by id in ImportCheckPassword or ResetImport.
                _context.Add(transferFile);
                _context.SaveChanges();

                ms.Close();

                return transferFile;
            }
            catch (HttpRequestException e)
            {

                // StatusCode is filled only when the failure came from a response status. A 404
                // means the PIN is unknown on the server, so the user gets the longer explanation
                // about misspelt PINs and expiry. Any other status, or a connection failure where
                // StatusCode is null, falls through to the generic message.
                if (e.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    string message = "Die Transferdatei konnte nicht heruntergeladen werden: Die PIN existiert nicht, dies kann folgende Gründe haben:\n" +
                        "- Prüfen Sie die Schreibweise (vor allem gerne verwechselt werden 0 (Null) und o (Omega) und 1 (eins) und l (Ludwig)).\n" +
                        "- Möglicherweise liegt das Bereitstellen mehr als 14 Tage zurück.\n\nLösung: Fragen Sie nach einer erneuten Bereitstellung, um eine neue PIN zu bekommen.";
                    // The message is logged at information level and then thrown as
                    // ClientException carrying the German text to the caller. The original
                    // exception is not attached as inner exception.
                    _logger.LogInformation(message);
                    throw new ClientException(message);
                }

                // The technical exception message is appended after a blank line, so the user sees
                // it below the retry hint.
                string message2 = "Die Transferdatei konnte nicht heruntergeladen werden.\nVersuchen Sie es evtl. später erneut.\n\n" + e.Message;
                _logger.LogInformation(message2);
                throw new ClientException(message2);
            }
            catch (System.Net.WebException e)
            {
                // The same mapping is applied to WebException. The response is cast to
                // HttpWebResponse; a missing or non-HTTP response yields null, which never equals
                // NotFound and leads to the generic message. Both catch blocks produce identical
                // texts, so the two exception types look the same to the user.
                if ((e.Response as System.Net.HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    string message = "Die Transferdatei konnte nicht heruntergeladen werden: Die PIN existiert nicht, dies kann folgende Gründe haben:\n" +
                        "- Prüfen Sie die Schreibweise (vor allem gerne verwechselt werden 0 (Null) und o (Omega) und 1 (eins) und l (Ludwig)).\n" +
                        "- Möglicherweise liegt das Bereitstellen mehr als 14 Tage zurück.\n\nLösung: Fragen Sie nach einer erneuten Bereitstellung, um eine neue PIN zu bekommen.";
                    _logger.LogInformation(message);
                    throw new ClientException(message);
                }

                string message2 = "Die Transferdatei konnte nicht heruntergeladen werden.\nVersuchen Sie es evtl. später erneut.\n\n" + e.Message;
                _logger.LogInformation(message2);
                throw new ClientException(message2);
            }
        }

        /// <summary>
        /// Inside an explicit database transaction, deletes the Jahrgang whose Id equals
        /// jahrgangToReplaceId and then commits. If jahrgangToReplaceId is null or matches no row,
        /// nothing is removed and an empty commit follows. Callers must not already have a
        /// transaction open on this context, because BeginTransaction starts a new one.
        /// </summary>
        public void OverrideZeugnisse(JahrgangContainer jahrgang, Benutzer user, Guid? jahrgangToReplaceId)
        {
            _context.Database.BeginTransaction();

            // Id is compared with a nullable Guid. When the argument is null no row matches, and
            // FirstOrDefault returns null.
            var existingJahrgang = _context.Jahrgaenge.FirstOrDefault(j => j.Id == jahrgangToReplaceId);
            if (existingJahrgang != null)
            {
                _context.Remove(existingJahrgang);
            }
            // The deletion is written here, within the transaction begun above. It only becomes
            // permanent at CommitTransaction.
            _context.SaveChanges();

            try
            {
                _context.SaveChanges();
                _context.Database.CommitTransaction();
            }
            catch (Exception e)
            {
                // If the second save or the commit fails, the transaction is rolled back. The bare
                // throw then rethrows the original exception with its stack trace intact.
                _logger.LogError(e, "Könnensprofil übernahme gescheitert");
                _context.Database.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Deletes a stored TransferFile by id; an unknown id is a no-op rather than an error. Find
        /// looks at entities already tracked by the context before querying, so a TransferFile
        /// added earlier on this context is found too.
        /// </summary>
        public void ResetImport(Guid transferId)
        {
            var transfer = _context.Find<TransferFile>(transferId);
            if (transfer != null)
            {
                _context.TransferFiles.Remove(transfer);
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Stores an uploaded archive as a TransferFile for benutzer and returns the saved entity.
        /// The bytes are first copied completely into TransferData. The upload is then opened a
        /// second time through OpenReadStream to read the Jahrgang.xml metadata. The name falls
        /// back to the fileName argument when the metadata or its Title is missing. A non-zip
        /// upload makes ZipArchive throw before anything is added to the context, so nothing is
        /// saved in that case.
        /// </summary>
        public TransferFile SaveTransferFile(IFormFile file, string fileName, Benutzer benutzer)
        {
            TransferFile transferFile = new()
            {
                BesitzerId = benutzer.Id
            };

            // The memory stream only exists to produce the byte array. ToArray copies its content,
            // so disposing the stream afterwards leaves TransferData intact.
            using (var ms = new MemoryStream())
            {
                file.CopyTo(ms);
                transferFile.TransferData = ms.ToArray();
            }

            // The archive reads from a new stream obtained from the form file, independent of the
            // earlier CopyTo. It stays open until the method returns.
            using var archive = new ZipArchive(file.OpenReadStream(), ZipArchiveMode.Read);
            var meta = ZipHelper.GetMetaData(archive, "Jahrgang.xml");
            transferFile.FileName = meta?.Title ?? fileName;

            _context.Add(transferFile);
            _context.SaveChanges();
            return transferFile;
        }

        /// <summary>
        /// Second step of the transfer import. It loads the caller's TransferFile, checks the
        /// password against the hash stored in the archive, converts the content and deletes the
        /// TransferFile. The password also serves as the decryption key for the encrypted entries
        /// read by ConvertJahrgang. The returned JahrgangContainer is not added to the context
        /// here; only the removal of the TransferFile is saved. If the conversion throws, the
        /// TransferFile stays stored, so it can be retried or discarded with ResetImport.
        /// </summary>
        public async Task<JahrgangContainer> ImportCheckPassword(string password, Guid transferId, Benutzer user)
        {
            // Filters on both id and owner. First throws InvalidOperationException when the id
            // does not exist or belongs to another user, so a foreign TransferFile never reaches
            // the password check.
            var transferFile = _context.TransferFiles.Where(t => t.Id == transferId && t.BesitzerId == user.Id).First();

            // TransferData is asserted non-null. Both ImportFileFromInternet and SaveTransferFile
            // always set it before saving.
            using var ms = new MemoryStream(transferFile.TransferData!);
            using var archive = new ZipArchive(ms, ZipArchiveMode.Read);
            var transferData = ZipHelper.GetTransferMetaData(archive);

            // If the transfer metadata is missing, transferData?.PasswordHash is null.
            // Equals(null) on the computed hash string is then false, so the wrong-password
            // message is thrown. Past this check, transferData is therefore known to be non-null.
            // The comparison is an exact, case-sensitive string match on the hash.
            if (!PasswordHelper.ComputePasswordHash(password).Equals(transferData?.PasswordHash))
            {
                throw new ClientException("Das angegebene Passwort ist leider falsch! Bitte versuchen Sie es erneut.");
            }

            // The license lookup runs only when the archive names a Kundennummer. Its result is
            // discarded, so it matters only if LizenzService throws or acts internally. An
            // exception here aborts the import before the TransferFile is touched.
            if (transferData.Kundennummer != null)
            {
                await _lizenzService.GetLicense(transferData.Kundennummer);
            }
            // The user's Kundennummer is overwritten with the archive value, even when that value
            // is null. In that case the XML branch of ConvertJahrgang throws InvalidDataException
            // because the Kundennummer is missing. Whether this change to user is persisted
            // depends on whether user is tracked by the context, because the SaveChanges below
            // writes everything pending.
            user.Kundennummer = transferData.Kundennummer;

            var jahrgang = ConvertJahrgang(archive, password, user);
            // The removal happens only after a successful conversion. The following save also
            // writes any other pending changes on the context.
            _context.Remove(transferFile);
            _context.SaveChanges();
            return jahrgang;
        }

        /// <summary>
        /// Imports every Jahrgang in a migration archive for user and saves each one as soon as it
        /// is converted. The Jahrgang named in latest.txt becomes the active one, and competence
        /// grids are seeded per distinct Bundesland at the end. Jahrgänge are found by their .sxml
        /// entries, and each name is passed to ConvertJahrgang as filename, which then expects
        /// name.sxml, name.fxml and name.xml entries. There is no surrounding transaction, so if a
        /// later Jahrgang fails, the earlier ones stay saved.
        /// </summary>
        public void ImportMigration(ZipArchive archive, string encryptionKey, Benutzer user)
        {
            // The user is reloaded from the context so that setting ActiveJahrgang changes a
            // tracked entity, which the next SaveChanges writes. First throws if no Benutzer row
            // has this id.
            var dbUser = _context.Benutzers.First(u => u.Id == user.Id);
            List<string> jahrgaenge = [];
            archive.Entries.ToList().ForEach(entry =>
            {
                // Only the extension decides, compared case-sensitively, so a .SXML entry is
                // ignored. entry.Name is the file name without folder, so both school/4a.sxml and
                // 4a.sxml yield 4a.
                if (Path.GetExtension(entry.Name) == ".sxml")
                {
                    jahrgaenge.Add(Path.GetFileNameWithoutExtension(entry.Name));
                }
            });

            // An archive without any .sxml entry is rejected before latest.txt is read or anything
            // is saved.
            if (!jahrgaenge.Any())
            {
                throw new ClientException("Datei enthält keinen Jahrgang.");
            }

            // Stays empty when latest.txt is absent. Then no Jahrgang name normally matches, and
            // ActiveJahrgang is left unchanged.
            var latestTxt = "";

            var latestEntry = archive.GetEntry("latest.txt");

            if (latestEntry != null)
            {
                using var latest = latestEntry.Open();
                using var reader = new StreamReader(latest);
                latestTxt = reader.ReadToEnd();
            }
            // Only the first line counts. Splitting on \n keeps a trailing \r from Windows line
            // endings: Klasse4a\r\nKlasse3b gives Klasse4a\r, and the Trim in the comparison below
            // removes the \r.
            String latestJahrgangName = latestTxt.Split("\n").First();
            List<string> bundeslaender = [];

            jahrgaenge.ForEach(jahrgangString =>
            {
                // The scope branch of ConvertJahrgang does not use the name. If the archive holds
                // FzConfig.JahrgangScopeFilename, every iteration converts that same scope
                // content.
                var jahrgang = ConvertJahrgang(archive, encryptionKey, user, jahrgangString);
                _context.Add(jahrgang);
                // Matches the trimmed first line of latest.txt against the entry name, ignoring
                // case. If several names match, the last one converted wins, because each match
                // overwrites ActiveJahrgang.
                if (latestJahrgangName.Trim().ToLower() == jahrgangString.ToLower())
                {
                    dbUser.ActiveJahrgang = jahrgang;
                }

                // Saving inside the loop writes the new Jahrgang, and on a match also the user's
                // ActiveJahrgang, before the next entry is converted.
                _context.SaveChanges();
                // Bundesland is asserted non-null; the XML branch always sets it from the sxml
                // school data. The list gets one value per Jahrgang, duplicates included, and
                // Distinct reduces it below.
                bundeslaender.Add(jahrgang.Bundesland!);
            });

            // Hessen seeds the user's competence grids from the imported report sets.
            bundeslaender.Distinct().ToList().ForEach(bundesland => AddKpRaster(bundesland, user, user.Kundennummer!));
        }

        /// <summary>
        /// Chooses competence-grid seeding by Bundesland. Only Hessen has seeding, matched
        /// case-insensitively against the Hessen Iso code; every other Bundesland is a no-op.
        /// </summary>
        private void AddKpRaster(string bundesland, Benutzer benutzer, string kundennummer)
        {
            if (bundesland.ToLower() == BundeslandType.Hessen.Iso.ToLower())
            {
                AddHeKpRaster(benutzer, kundennummer);
            }
        }

        /// <summary>
        /// For each of five fixed (Klassenstufe, Halbjahr) pairs, takes the user's Zeugnissatz with
        /// the greatest Schuljahr and stores a copy of its competence grid as a new
        /// BenutzerKPRaster. Pairs without a matching Zeugnissatz, without Content, or whose copy
        /// is not a KPRaster are skipped without error. The query reads all of the user's
        /// Zeugnissätze, so an older Jahrgang can supply the grid. Each call adds new rows and
        /// saves each one separately; existing BenutzerKPRaster rows are not replaced.
        /// </summary>
        private void AddHeKpRaster(Benutzer benutzer, string kundennummer)
        {
            (int klassenstufe, int halbjahr)[] klassenstufensAndHalbjahrs = [
                            (2, 1),
                (3, 0),
                (3, 1),
                (4, 0),
                (4, 1),
                            ];

            // Halbjahr values here are 0 and 1, and the stored Klassenstufe string adds one to the
            // Halbjahr. So the pair (3, 0) becomes 3_1 and the pair (2, 1) becomes 2_2.
            foreach (var item in klassenstufensAndHalbjahrs)
            {
                int klassenstufe = item.klassenstufe;
                int halbjahr = item.halbjahr;

                // The owner filter runs in the database. The Klassenstufe and Halbjahr filter and
                // the ordering then run in memory on the loaded list. Descending order on
                // Schuljahr makes FirstOrDefault return the latest school year, or null when the
                // pair has no Zeugnissatz. The query is repeated for each of the five pairs.
                var zeugnissatz = _context.Zeugnissaetze
                                    .Include(zs => zs.Jahrgang)
                                    .Where(zs => zs.Jahrgang.BesitzerId == benutzer.Id)
                                    .ToList()
                                    .Where(zs => zs.Klassenstufe == klassenstufe && zs.Halbjahr == halbjahr)
                                    .ToList()
                                    .OrderByDescending(zs => zs.Schuljahr)
                                    .FirstOrDefault();

                // Content may be null and is checked, while Raster is asserted non-null. The copy
                // is cast with as, so a result that is not a KPRaster becomes null and the pair is
                // skipped.
                if (zeugnissatz != null && zeugnissatz.Content != null)
                {
                    // A separate copy is stored rather than the Zeugnissatz's own grid object.
                    var kpRasterClone = RenvodorKopierer.CloneObject(zeugnissatz.Content.Raster!) as KPRaster;
                    if (kpRasterClone != null)
                    {
                        // Kundennummer comes from the caller, which passes user.Kundennummer.
                        // LastUpdate is the server's local time with its offset.
                        BenutzerKPRaster nextKpRaster = new(benutzer)
                        {
                            Kundennummer = kundennummer,
                            Klassenstufe = $"{klassenstufe}_{halbjahr + 1}",
                            LastUpdate = DateTimeOffset.Now,
                            Raster = kpRasterClone,
                        };
                        _context.Add(nextKpRaster);
                        _context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a JahrgangContainer from an archive, decrypting entries with encryptionKey. If
        /// the FzConfig.JahrgangScopeFilename entry exists, it is decrypted as JSON and mapped
        /// through JahrgangMapper. Otherwise filename.sxml and filename.fxml are read, filename.xml
        /// supplies the Guid, and the Jahrgang is assembled in four steps. The result is not added
        /// to the service's context; callers decide whether to save it. Missing sxml or fxml, an
        /// unreadable Bundesland or a user without Kundennummer raise InvalidDataException.
        /// </summary>
        public JahrgangContainer ConvertJahrgang(ZipArchive archive, string encryptionKey, Benutzer user, string filename = "Jahrgang")
        {
            var encryptedScopeEntry = archive.GetEntry(FzConfig.JahrgangScopeFilename);
            if (encryptedScopeEntry != null)
            {
                // 4) Einlesen & als Container speichern
                using var entryStream = encryptedScopeEntry.Open();
                using var ms = new MemoryStream();
                // The scope branch maps into a freshly created context with single-query
                // behaviour, not the injected one. The Jahrgang is then taken from that context's
                // Local view, which lists tracked entities without querying the database.
                using (IApplicationDbContext context = PriraRen.Data.ContentModel.ContentContextFactory.CreateDbContext(QuerySplittingBehavior.SingleQuery))
                {
                    entryStream.CopyTo(ms);
                    // The entry bytes are decrypted with the same key as the XML entries.
                    // BackupJsonContractResolver controls how the JSON members are bound to
                    // JahrgangScopeDto.
                    var scopeDto = JsonConvert.DeserializeObject<JahrgangScopeDto>(StringEncryptionHelper.Decrypt(ms.ToArray(), encryptionKey), new JsonSerializerSettings
                    {
                        ContractResolver = new BackupJsonContractResolver()
                    });

                    JahrgangMapper.AddFromScope(context, scopeDto);
                    // First throws InvalidOperationException when AddFromScope tracked no
                    // Jahrgang. If several are tracked, the first in the Local view is returned.
                    return context.Jahrgaenge.Local.First();
                }
            }
            else
            {
                // The metadata is optional and only supplies the Guid used below.
                var jahrgangMetaData = ZipHelper.GetMetaData(archive, filename + ".xml");
                SxmlDocument? sxml = null;
                FxmlDocument? fxml = null;

                // Each encrypted entry is copied to a byte array, decrypted into an XML string and
                // parsed. An absent entry leaves its document null, and both are checked together
                // after the two reads.
                var encryptedFxmlEntry = archive.GetEntry(filename + ".fxml");
                if (encryptedFxmlEntry is not null)
                {
                    using var stream = encryptedFxmlEntry.Open();
                    using var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    var entryBytes = ms.ToArray();

                    // A wrong key fails here with whatever exception the decryption or XML reader
                    // throws. Nothing has been created at this point.
                    using var reader = new StringReader(StringEncryptionHelper.Decrypt(entryBytes, encryptionKey));
                    fxml = RenvodorXmlReader.ReadFxml(reader);
                }

                var encryptedSxmlEntry = archive.GetEntry(filename + ".sxml");
                if (encryptedSxmlEntry is not null)
                {
                    using var stream = encryptedSxmlEntry.Open();
                    using var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    var entryBytes = ms.ToArray();

                    using var reader = new StringReader(StringEncryptionHelper.Decrypt(entryBytes, encryptionKey));
                    sxml = RenvodorXmlReader.ReadSxml(reader);
                }

                // Both documents are required. sxml supplies the school block, and fxml supplies
                // the Zeugnissätze, Schüler and Zeugnisse.
                if (sxml != null && fxml != null)
                {
                    // These maps link the ids used inside fxml to the new containers, so step 3
                    // can connect each Zeugnis to them. Dictionary.Add throws ArgumentException if
                    // fxml repeats an id.
                    Dictionary<int, SchuelerContainer> schuelerMapping = [];
                    Dictionary<int, ZeugnissatzContainer> zeugnissatzMapping = [];

                    // The old Bundesland code from the school block is translated to the new code.
                    // A missing school block, a missing code, or a code the converter turns into
                    // null stops the import.
                    string? bundeslandStr = sxml?.Schule?.Bundesland is string b ? ConverterExtension.OldToNewBundeslandTyp(b) : null;
                    if (bundeslandStr == null)
                    {
                        throw new InvalidDataException("Bundesland kann nicht aus sxml gelesen werden.");
                    }

                    if (user.Kundennummer == null)
                    {
                        throw new InvalidDataException("Kundennummer nicht gesetzt.");
                    }
                    // The metadata Guid is reused as a string when present; otherwise a new one is
                    // generated. The constructor receives the user, the Kundennummer checked above
                    // and the converted Bundesland.
                    JahrgangContainer jahrgang = new(user, user.Kundennummer, bundeslandStr)
                    {
                        Guid = jahrgangMetaData?.Guid ?? Guid.NewGuid().ToString()
                    };
                    jahrgang.Content.Klassenleitung = sxml?.Schule?.Bezeichnung_Klassenleiter;
                    jahrgang.Content.Schulleitung = sxml?.Schule?.Bezeichnung_Schulleiter;

                    // Only RLP reads extra Jahrgang data from the school extension: location,
                    // header lines, school address and recommendation date. Unlike the Zeugnissatz
                    // extensions below, this extension is parsed without renaming its root.
                    if (jahrgang.Bundesland == BundeslandType.RLP.Iso)
                    {
                        var rpJahrgangData = RenvodorXmlReader.ReadExtension<RP_Jahrgang>(sxml?.Schule?.Extension);
                        if (rpJahrgangData != null)
                        {
                            var data = rpJahrgangData.Data;
                            jahrgang.Content.Schulort = data.T_Schulort;
                            jahrgang.Content.ZeugniskopfZeile1 = data.T_ZeugniskopfZeile1;
                            jahrgang.Content.ZeugniskopfZeile2 = data.T_ZeugniskopfZeile2;
                            jahrgang.Content.AnschriftSchule = data.T_AnschriftSchule;
                            jahrgang.Content.Empfehlungausgabedatum = ConverterExtension.DateToString(data.EmpfehlungAusgabeDatum);
                        }
                    }

                    // 1) Zeugnissätze übernehmen
                    foreach (var oldZeugnissatz in fxml.Zeugnissaetze)
                    {
                        // Step 1 creates one ZeugnissatzContainer per old Zeugnissatz and copies
                        // the common fields. It then applies at most one Bundesland block, because
                        // jahrgang.Bundesland equals only one Iso code.
                        ZeugnissatzContainer newZeugnissatz = new(jahrgang, oldZeugnissatz.Schuljahr, oldZeugnissatz.Halbjahr, oldZeugnissatz.Klassenstufe);
                        newZeugnissatz.Content.Klassenbezeichnung = oldZeugnissatz.Klassenbezeichnung;
                        newZeugnissatz.Content.Klassenleitung = oldZeugnissatz.Bezeichnung_Klassenleiter;
                        newZeugnissatz.Content.Schulleitung = oldZeugnissatz.Bezeichnung_Schulleiter;
                        // Dates are turned into strings by ConverterExtension.DateToString, as are
                        // all date fields throughout this conversion.
                        newZeugnissatz.Content.Zeugnisausgabedatum = ConverterExtension.DateToString(oldZeugnissatz.Datum_Zeugnisausgabe);
                        newZeugnissatz.Content.Klassenkonferenzdatum = ConverterExtension.DateToString(oldZeugnissatz.Datum_Klassenkonferenz);
                        newZeugnissatz.Content.Wiederbeginn = ConverterExtension.DateToString(oldZeugnissatz.Datum_Wiederbeginn);
                        newZeugnissatz.Content.WiederbeginnUhrzeit = oldZeugnissatz.Uhrzeit_Wiederbeginn;
                        newZeugnissatz.Content.SprachenportfolioSprache = ConverterExtension.OldToNewRPSprachenportfolioSprache(oldZeugnissatz.RLP_Sprachenportfolio);

                        // Saarland takes Zeugnislevel, the supplementary-explanation flag and the
                        // points flag from the extension. Is15 is false when the school
                        // configuration cannot be parsed. Before parsing, the root element is
                        // renamed from DocumentElement to NewDataSet, as for every Zeugnissatz
                        // extension below.
                        if (jahrgang.Bundesland == BundeslandType.Saarland.Iso)
                        {
                            var slData = RenvodorXmlReader.ReadExtension<SL_Zeugnissatz>(oldZeugnissatz.Extension?.Replace("DocumentElement", "NewDataSet"));
                            if (slData != null)
                            {
                                newZeugnissatz.Content.Zeugnislevel = slData.Data.Zeugnislevel;
                                newZeugnissatz.Content.ErgaenzendeErlaeuterungen = slData.Data.ErgaenzendeErlaeuterungen ?? false;

                                var schulConfig = SLSchulConfig.Parse(slData.Data.T_Schulkonfiguration);
                                newZeugnissatz.Content.Is15 = schulConfig?.PunkteSystem ?? false;
                            }
                        }
                        if (jahrgang.Bundesland == BundeslandType.RLP.Iso)
                        {
                            var data = RenvodorXmlReader.ReadExtension<RP_Zeugnissatz>(oldZeugnissatz.Extension?.Replace("DocumentElement", "NewDataSet"));

                            if (data != null)
                            {
                                var rpData = data.Data;
                                newZeugnissatz.Content.ProtokollDatum = ConverterExtension.DateToString(rpData.ProtokollDatum);
                                newZeugnissatz.Content.DuForm = rpData.DuForm ?? false;

                                // Each area's serialized item list is deserialized and appended to
                                // the matching Bereich of the Zeugnissatz grid. GetBereich takes a
                                // key and an optional sub-key, such as deutsch with lesen. Its
                                // result is nullable, so a Bereich missing from the grid makes the
                                // following .Items throw NullReferenceException.
                                newZeugnissatz.GetBereich("sozialLernArbeitsverhalten")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_LernArbeitsSozialverhalten));
                                newZeugnissatz.GetBereich("religion", "katholisch")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Religion_Ethik_Katholisch));
                                newZeugnissatz.GetBereich("religion", "evangelisch")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Religion_Ethik_Evangelisch));
                                newZeugnissatz.GetBereich("religion", "ethik")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Religion_Ethik_Ethik));
                                newZeugnissatz.GetBereich("religion", "sonst")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Religion_Ethik_Sonst));
                                newZeugnissatz.GetBereich("deutsch", "sprechenZuhoeren")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Deutsch_Sprechen_Zuhoeren));
                                newZeugnissatz.GetBereich("deutsch", "lesen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Deutsch_Lesen_UmgangTxtMedien));
                                newZeugnissatz.GetBereich("deutsch", "texteVerfassen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Deusch_Texte_Verfassen));
                                newZeugnissatz.GetBereich("deutsch", "rechtschreiben")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Deutsch_Richtig_Schreiben));
                                newZeugnissatz.GetBereich("deutsch", "spracheUntersuchen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Deutsch_Sprache_Untersuchen));
                                newZeugnissatz.GetBereich("mathematik", "geometrie")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Mathe_Geometrie));
                                newZeugnissatz.GetBereich("mathematik", "zahlenRechnen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Mathe_Zahlen_Rechnen));
                                newZeugnissatz.GetBereich("mathematik", "sachrechnenGroessen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Mathe_Sachrechnen_Groessen));
                                newZeugnissatz.GetBereich("sachunterricht")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Sachunterricht));
                                newZeugnissatz.GetBereich("musik")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Musik));
                                newZeugnissatz.GetBereich("sport")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Sport));
                                newZeugnissatz.GetBereich("bildendeKunst")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_BK_Textiles_Werken));
                                newZeugnissatz.GetBereich("herkunftssprache", "sprache1")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Herkunftssprache));
                                newZeugnissatz.GetBereich("herkunftssprache", "sprache2")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Herkunftssprache_Sprache2));
                                newZeugnissatz.GetBereich("herkunftssprache", "sprache3")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Herkunftssprache_Sprache3));
                                newZeugnissatz.GetBereich("herkunftssprache", "sprache4")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Herkunftssprache_Sprache4));
                                newZeugnissatz.GetBereich("herkunftssprache", "sprache5")!.Items.AddRange(ConverterExtension.DeserializeKPItems(rpData.T_KP_Herkunftssprache_Sprache5));

                                // KPItemsPublic and IsKPActive default to false when the school
                                // configuration is missing or cannot be parsed.
                                var schulConfig = PriraRen.DataXml.RPSchulConfig.Parse(rpData.T_Schulkonfiguration);
                                newZeugnissatz.GetRaster()!.KPItemsPublic = schulConfig?.KPItemsPublic ?? false;
                                newZeugnissatz.GetRaster()!.IsKPActive = schulConfig?.IsKPActive ?? false;
                            }
                        }
                        // Hessen fills five competence areas, several Zeugnissatz fields and the
                        // grid's column headers.
                        if (jahrgang.Bundesland == BundeslandType.Hessen.Iso)
                        {
                            var data = RenvodorXmlReader.ReadExtension<HE_Zeugnissatz>(oldZeugnissatz.Extension?.Replace("DocumentElement", "NewDataSet"));

                            if (data != null)
                            {
                                var heData = data.Data;

                                newZeugnissatz.GetBereich("sozialLernArbeitsverhalten")!.Items.AddRange(ConverterExtension.DeserializeKPItems(heData.T_KP_AVHSVH));
                                newZeugnissatz.GetBereich("deutsch", "sprechenZuhoeren")!.Items.AddRange(ConverterExtension.DeserializeKPItems(heData.T_KP_Deutsch_Sprechen_Zuhoeren));
                                newZeugnissatz.GetBereich("deutsch", "lesen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(heData.T_KP_Deutsch_Lesen_UmgangTxtMedien));
                                newZeugnissatz.GetBereich("deutsch", "texteVerfassen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(heData.T_KP_Deusch_Texte_Verfassen));
                                newZeugnissatz.GetBereich("deutsch", "spracheUntersuchen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(heData.T_KP_Deutsch_Sprache_Untersuchen));

                                newZeugnissatz.Content.FremdspracheBezeichnung = heData.T_FremdspracheBezeichnung;
                                newZeugnissatz.Content.AnlageTyp = ConverterExtension.OldToNewAnlageTyp(heData.AT_AnlageTyp);
                                newZeugnissatz.Content.AnlageKeineUnterschriften = heData.AnlageKeineUnterschriften ?? false;
                                newZeugnissatz.Content.BemerkungDeutschAnlageAktiv = heData.BemerkungDeutschAnlageAktiv ?? false;
                                newZeugnissatz.Content.BemerkungAsvAnlageAktiv = heData.BemerkungAsvAnlageAktiv ?? false;

                                // An empty T_KPColumnDefinition produces a default definition, so
                                // the null checks only guard the result of Deserialize. The
                                // headers are appended after any headers the grid already has.
                                KPColumnDefinition kpData = string.IsNullOrEmpty(heData.T_KPColumnDefinition) ? new KPColumnDefinition() : KPColumnDefinition.Deserialize(heData.T_KPColumnDefinition);
                                if (kpData != null)
                                {
                                    if (kpData.Headers != null)
                                    {
                                        newZeugnissatz.GetRaster()!.Headers.AddRange(kpData.Headers);
                                    }
                                }
                            }
                        }
                        // BW fills the competence areas of every subject, the foreign language
                        // name and the column headers, in the same pattern as Hessen.
                        if (jahrgang.Bundesland == BundeslandType.BW.Iso)
                        {
                            var data = RenvodorXmlReader.ReadExtension<BW_Zeugnissatz>(oldZeugnissatz.Extension?.Replace("DocumentElement", "NewDataSet"));
                            if (data != null)
                            {
                                var bwData = data.Data;

                                // The four social and working-behaviour areas go into sub-keys of
                                // sozialLernArbeitsverhalten. RLP and Hessen, in contrast, fill
                                // the parent Bereich.
                                newZeugnissatz.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Sozialverhalten));
                                newZeugnissatz.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_ArbeitenLernen_Zusammenarbeit));
                                newZeugnissatz.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_ArbeitenLernen_Eigenstaendig));
                                newZeugnissatz.GetBereich("sozialLernArbeitsverhalten", "sorgfalt")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_ArbeitenLernen_Sorgfalt));

                                newZeugnissatz.GetBereich("deutsch", "sprechenZuhoeren")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Deutsch_Sprechen_Zuhoeren));
                                newZeugnissatz.GetBereich("deutsch", "texteVerfassen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Deutsch_Texte_Schreiben));
                                newZeugnissatz.GetBereich("deutsch", "spracheUntersuchen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Deutsch_Sprache_Untersuchen));
                                newZeugnissatz.GetBereich("deutsch", "lesen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Deutsch_Lesen));
                                newZeugnissatz.GetBereich("deutsch", "rechtschreiben")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Deutsch_Rechtschreiben));

                                newZeugnissatz.GetBereich("mathematik", "zahlen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Mathe_Zahlen));
                                newZeugnissatz.GetBereich("mathematik", "groessen")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Mathe_Groessen));
                                newZeugnissatz.GetBereich("mathematik", "raum")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Mathe_Raum));
                                newZeugnissatz.GetBereich("mathematik", "daten")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Mathe_Daten));

                                newZeugnissatz.GetBereich("fremdsprache")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Fremdsprache));
                                newZeugnissatz.GetBereich("sachunterricht")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Sachunterricht));
                                newZeugnissatz.GetBereich("musik")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Musik));
                                newZeugnissatz.GetBereich("bildendeKunst")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Kunst));
                                newZeugnissatz.GetBereich("sport")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Sport));
                                newZeugnissatz.GetBereich("religion")!.Items.AddRange(ConverterExtension.DeserializeKPItems(bwData.T_KP_Religion));

                                // The foreign language name is copied as a plain string without
                                // conversion.
                                newZeugnissatz.Content.FremdspracheBezeichnung = bwData.EN_BWFremdsprache_Fremdsprachensprache;

                                KPColumnDefinition kpData = string.IsNullOrEmpty(bwData.T_KPColumnDefinition) ? new KPColumnDefinition() : KPColumnDefinition.Deserialize(bwData.T_KPColumnDefinition);
                                if (kpData != null)
                                {
                                    if (kpData.Headers != null)
                                    {
                                        newZeugnissatz.GetRaster()!.Headers.AddRange(kpData.Headers);
                                    }
                                }
                            }
                        }
                        // UpdateContentString runs after the last Content change of the
                        // Zeugnissatz. The same order is kept for the Schüler, the Zeugnisse and
                        // the Jahrgang below.
                        newZeugnissatz.UpdateContentString();
                        jahrgang.Zeugnissaetze.Add(newZeugnissatz);
                        // The old id is recorded only after the Zeugnissatz is fully built and
                        // added to the Jahrgang.
                        zeugnissatzMapping.Add(oldZeugnissatz.id, newZeugnissatz);
                    }

                    // 2) Schüler übernehmen
                    foreach (var oldSchueler in fxml.Schueler)
                    {
                        // Step 2 converts each old Schüler. A missing name, first name or
                        // birthplace becomes an empty string, Geschlecht is copied as it is, and
                        // Weiterfuehren becomes IsAktiv.
                        SchuelerContainer newSchueler = new(jahrgang);
                        newSchueler.Content.Name = oldSchueler.Name ?? "";
                        newSchueler.Content.Vorname = oldSchueler.Vorname ?? "";
                        newSchueler.Content.Geschlecht = oldSchueler.Geschlecht;
                        newSchueler.Content.Geburtsdatum = ConverterExtension.DateToString(oldSchueler.Geburtsdatum);
                        newSchueler.Content.Geburtsort = oldSchueler.Geburtsort ?? "";
                        newSchueler.Content.IsAktiv = oldSchueler.Weiterfuehren;
                        newSchueler.Content.SchuelerTyp = ConverterExtension.OldToNewSchuelerTyp(oldSchueler.SchuelerTyp);

                        // RLP adds the parents' address from the Schüler extension, again without
                        // renaming the root element.
                        if (jahrgang.Bundesland == BundeslandType.RLP.Iso)
                        {
                            var data = RenvodorXmlReader.ReadExtension<RP_Schueler>(oldSchueler.Extension);

                            if (data != null)
                            {
                                var rpData = data.Data;
                                newSchueler.Content.AnschriftEltern = rpData.T_AnschriftEltern;
                            }
                        }

                        newSchueler.UpdateContentString();
                        jahrgang.Schuelers.Add(newSchueler);
                        // As with the Zeugnissatz map, a duplicate Schüler id throws
                        // ArgumentException.
                        schuelerMapping.Add(oldSchueler.id, newSchueler);
                    }

                    // 3) Zeugnisse erstellen (und direkt zuweisen)
                    foreach (var xmlZeugnis in fxml.Zeugnisse)
                    {
                        // Step 3 converts each old Zeugnis with the containers found by its
                        // schueler_id and zeugniskopf_id; zeugniskopf_id is the Zeugnissatz id
                        // recorded in step 1. An id missing from either map throws
                        // KeyNotFoundException and aborts the whole conversion.
                        var zeugnis = ConvertToZeugnis(xmlZeugnis, jahrgang, schuelerMapping[xmlZeugnis.schueler_id], zeugnissatzMapping[xmlZeugnis.zeugniskopf_id], user);
                        zeugnis.UpdateContentString();
                        // The Zeugnis goes into the Zeugnisse list of the Zeugnissatz it
                        // references, not directly into the Jahrgang.
                        zeugnis.Zeugnissatz.Zeugnisse.Add(zeugnis);
                    }

                    //4) For Schuelers, which do not occure in Zeugnisse, create placeholder Zeugnisse. 
                    foreach (var zeugnissatz in jahrgang.Zeugnissaetze)
                    {
                        // Step 4 gives every Schüler a Zeugnis in every Zeugnissatz. Example: 2
                        // Zeugnissätze, 3 Schüler and 4 imported Zeugnisse on distinct pairs
                        // produce 2 placeholders, for 6 in total. Duplicates from step 3 are kept,
                        // because only a missing pair creates a new Zeugnis.
                        foreach (var schueler in jahrgang.Schuelers)
                        {
                            // The lookup compares against the container objects created in steps 1
                            // and 2, which are the same instances ConvertToZeugnis received.
                            var zeugnis = zeugnissatz.Zeugnisse.FirstOrDefault(z => z.Zeugnissatz == zeugnissatz && z.Schueler == schueler);
                            if (zeugnis == null)
                            {
                                zeugnis = new(schueler, zeugnissatz);
                                // The placeholder takes its Zeugnislevel from the Zeugnissatz and
                                // its names and type from the Schüler. ZeugnisHook then sets the
                                // Bundesland-specific defaults before the content string is built.
                                zeugnis.Content.Zeugnislevel = zeugnissatz.Content.Zeugnislevel;
                                zeugnis.Content.SchuelerName = schueler.Content.Name;
                                zeugnis.Content.SchuelerVorname = schueler.Content.Vorname;
                                zeugnis.Content.SchuelerTyp = schueler.Content.SchuelerTyp;
                                ZeugnisHook.InitForBundesland(zeugnissatz.Jahrgang.Bundesland, zeugnis);
                                zeugnissatz.Zeugnisse.Add(zeugnis);
                                zeugnis.UpdateContentString();
                            }
                        }
                    }

                    // Built last, after every child container is complete. The Jahrgang is
                    // returned without saving.
                    jahrgang.UpdateContentString();
                    return jahrgang;
                }
                else
                {
                    // Reached when the sxml or fxml entry for filename is missing.
                    throw new InvalidDataException("sxml/fxml nicht gefunden in zip");
                }
            }
        }

        /// <summary>
        /// Builds one ZeugnisContainer for a Schüler and a Zeugnissatz from an old XML Zeugnis.
        /// Common fields come first, then an optional layout JSON, then one Bundesland block that
        /// reads the benotung extension into the Zeugnis Bereiche. If the extension cannot be read,
        /// data is null and only the common fields are set. Every Bereich access is asserted with
        /// !, so a Bereich the Zeugnis lacks throws NullReferenceException. The container is
        /// returned unattached; ConvertJahrgang adds it to the Zeugnissatz.
        /// </summary>
        public ZeugnisContainer ConvertToZeugnis(PriraRen.Server.Transfer.Xml.Zeugnis xmlZeugnis, JahrgangContainer jahrgang, SchuelerContainer schueler, ZeugnissatzContainer zeugnissatz, Benutzer benutzer)
        {
            ZeugnisContainer zeugnis = new(schueler, zeugnissatz);
            // The license row is looked up for every Zeugnis, before any Bundesland check. First
            // throws when no Schullizenz matches the user's Kundennummer, so every conversion
            // needs that row in the database.
            var schullizenz = _context.Schullizenzen.First(s => s.Kundennummer == benutzer.Kundennummer);

            zeugnis.Content.SchuelerVorname = xmlZeugnis.Schueler_Vorname ?? "";
            zeugnis.Content.SchuelerName = xmlZeugnis.Schueler_Name ?? "";
            zeugnis.Content.SchuelerTyp = ConverterExtension.OldToNewSchuelerTyp(xmlZeugnis.Schueler_SchuelerTyp);
            zeugnis.Content.ZeugnisTyp = ConverterExtension.OldToNewZeugnisTyp(xmlZeugnis.ZeugnisTyp);
            zeugnis.Content.Zeugnisausgabedatum = ConverterExtension.DateToString(xmlZeugnis.Datum_Zeugnis);
            // Absence hours and days are copied as they are, without conversion.
            zeugnis.Content.FehlstundenEntschuldigt = xmlZeugnis.Fehlstunden_entschuldigt;
            zeugnis.Content.FehlstundenUnentschuldigt = xmlZeugnis.Fehlstunden_unentschuldigt;
            zeugnis.Content.FehltageEntschuldigt = xmlZeugnis.Fehltage_entschuldigt;
            zeugnis.Content.FehltageUnentschuldigt = xmlZeugnis.Fehltage_unentschuldigt;
            // The old Status becomes the Versetzungsvermerk type, and Statustext becomes its text.
            zeugnis.Content.VersetzungsvermerkTyp = ConverterExtension.OldToNewVersetzungsvermerkTyp(xmlZeugnis.Status);
            zeugnis.Content.VersetzungsvermerkText = xmlZeugnis.Statustext;



            // Layout is a JSON object mapping a form key to a UserLayoutFormular, and each key is
            // copied into its value's FormularKey; an object with keys A and B gives two layouts
            // with FormularKey A and B. Layouts is created only when there is an entry to add, so
            // it stays untouched when the JSON is empty or null.
            if (!string.IsNullOrEmpty(xmlZeugnis?.Layout))
            {
                var dic = JsonConvert.DeserializeObject<IDictionary<string, UserLayoutFormular>>(xmlZeugnis.Layout);

                List<UserLayoutFormular> layoutForms = dic?.Select(kvp =>
                {
                    kvp.Value.FormularKey = kvp.Key;
                    return kvp.Value;
                })
                .ToList() ?? [];

                foreach (var layoutForm in layoutForms)
                {
                    if (zeugnis.Content.Layouts == null)
                    {
                        zeugnis.Content.Layouts = [];
                    }
                    zeugnis.Content.Layouts.Add(layoutForm);
                }
            }


            // Saarland reads SL_Zeugnis from benotung. Unlike the other branches, its payload sits
            // under data.Zeugnis rather than data.Data.
            if (jahrgang.Bundesland == BundeslandType.Saarland.Iso)
            {
                var data = RenvodorXmlReader.ReadExtension<SL_Zeugnis>(xmlZeugnis?.benotung);

                if (data != null)
                {
                    SL_ZeugnisZeugnis slData = data.Zeugnis;

                    // A stored Zeugnislevel of 0 becomes null; any other value is kept.
                    zeugnis.Content.Zeugnislevel = slData.Zeugnislevel == 0 ? null : slData.Zeugnislevel;
                    zeugnis.Content.Schulbesuchsjahr = slData.Schulbesuchsjahr;

                    zeugnis.Content.Bemerkungen = slData.T_Bemerkungen;
                    zeugnis.Content.BesondereFaehigkeiten = slData.T_Faehigkeiten;
                    zeugnis.Content.FormularTyp = slData.T_FormularTyp;


                    // Free texts, behaviour grades and subject grades go into the matching
                    // Bereiche. Head grades use the Kopfnote converter, and subject grades use the
                    // Note converter.
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Text = slData.T_Verhalten_Text;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Text = slData.T_Mitarbeit_Text;
                    zeugnis.GetBereich("fachbezogeneLernLeistungsentwicklung")!.Text = slData.T_Verbalbeurteilung;

                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Note = ConverterExtension.OldToNewKopfnoteMitSuffix(slData.HG_Verhalten);
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Note = ConverterExtension.OldToNewKopfnoteMitSuffix(slData.HG_Mitarbeit);

                    zeugnis.GetBereich("religion")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Religion);
                    zeugnis.GetBereich("deutsch")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Deutsch);
                    zeugnis.GetBereich("deutsch", "sprechenZuhoeren")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Deutsch_MuendlicheDarstellung);
                    zeugnis.GetBereich("deutsch", "lesen")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Deutsch_Lesen);
                    zeugnis.GetBereich("deutsch", "texteVerfassen")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Deutsch_SchriftlicheDarstellung);
                    zeugnis.GetBereich("deutsch", "rechtschreiben")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Deutsch_Rechtschreiben);
                    zeugnis.GetBereich("sachunterricht")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Sachunterricht);
                    zeugnis.GetBereich("mathematik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Mathematik);
                    zeugnis.GetBereich("bildendeKunst")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_BildendeKunst);
                    zeugnis.GetBereich("musik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Musik);
                    zeugnis.GetBereich("sport")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Sport);
                    zeugnis.GetBereich("schrift")!.Note = ConverterExtension.OldToNewNoteMitSuffix(slData.G_Schrift);

                    // Report parts are mapped by letter: A to learning development, B to working
                    // attitude, C to social behaviour, D to reasoning and E to expression. G goes
                    // to the summary field.
                    zeugnis.GetBereich("entwicklungSozialverhalten")!.Text = slData.T_EntwicklungsberichtC;
                    zeugnis.GetBereich("entwicklungArbeitshaltung")!.Text = slData.T_EntwicklungsberichtB;
                    zeugnis.GetBereich("entwicklungLernLeistungsentwicklung")!.Text = slData.T_EntwicklungsberichtA;
                    zeugnis.GetBereich("entwicklungDenkvermoegen")!.Text = slData.T_EntwicklungsberichtD;
                    zeugnis.GetBereich("entwicklungAusdrucksfaehigkeit")!.Text = slData.T_EntwicklungsberichtE;

                    zeugnis.Content.EntwicklungZusammenfassung = slData.T_EntwicklungsberichtG;

                    // All three restriction fields, including the free-text one, go through the
                    // same Beschraenkung converter.
                    zeugnis.Content.Beschraenkung = ConverterExtension.OldToNewBeschraenkungTyp(slData.BS_Beschraenkung);
                    zeugnis.Content.BeschraenkungAnlage = ConverterExtension.OldToNewBeschraenkungTyp(slData.BS_BeschraenkungAnlage);
                    zeugnis.Content.BeschraenkungAnlageFreitext = ConverterExtension.OldToNewBeschraenkungTyp(slData.BS_BeschraenkungAnlageFreitext);

                    zeugnis.Content.FontSizeFactor = slData.FontSizeFactor;
                    zeugnis.Content.AnlageFreitextAktiv = slData.AnlageFreitextAktiv ?? false;
                    zeugnis.Content.AnlageFreitext = slData.T_AnlageFreitext;

                    zeugnis.Content.ErlaeuterungenAktiv = slData.ErgaenzendeErlaeuterungenAktiv ?? false;
                    zeugnis.Content.Erlaeuterungen = slData.T_ErgaenzendeErlaeuterungen;

                    zeugnis.Content.Erziehungsberechtigte = slData.T_Erziehungsberechtigte;
                    zeugnis.Content.Anschrift = slData.T_Anschrift;
                    zeugnis.Content.Teilnehmer = slData.T_Teilnehmer;
                    zeugnis.Content.Gespraechsinhalte = slData.T_Gespraechsinhalte;
                    zeugnis.Content.Vereinbarungen = slData.T_Vereinbarungen;
                    zeugnis.Content.WeitereBesprechungspunkte = slData.T_WeitereBesprechungspunkte;
                    zeugnis.Content.GespraechGefuehrtVon = slData.T_GespraechGefuehrtVon;
                    zeugnis.Content.Foerderschullehrer = slData.T_Foerderschullehrer;
                    zeugnis.Content.GespraechEinladungAm = slData.T_GespraechEinladungAm;
                    zeugnis.Content.GespraechEinladungAnzahl = slData.T_GespraechEinladungAnzahl;
                    zeugnis.Content.VorgeseheneGespraechsinhalte = slData.T_VorgeseheneGespraechsinhalte;
                    zeugnis.Content.Lernentwicklungsbericht = slData.T_Lernentwicklungsbericht;
                    zeugnis.Content.SchriftlicheMitteilungHinweise = slData.T_SchriftlicheMitteilungHinweise;

                    // The school license entry for this Schuljahr and Halbjahr decides the
                    // Sprachenportfolio. If bilingual, T_BilingualerUnterricht is converted.
                    // Otherwise the value is Leer when SuppressPflichtFranz is true and FranzEng
                    // when it is false or null. A missing license entry counts as not bilingual.
                    bool isBilingual = schullizenz.GetZeugniskopfLicense(zeugnissatz.Schuljahr, zeugnissatz.Halbjahr)?.IsBilingual ?? false;
                    if (isBilingual)
                    {
                        zeugnis.Content.Sprachenportfolio = ConverterExtension.OldToNewSLSprachenportfolioTyp(slData.T_BilingualerUnterricht);
                    }
                    else
                    {
                        zeugnis.Content.Sprachenportfolio = slData.SuppressPflichtFranz == true ? "Leer" : "FranzEng";
                    }
                }
            }
            // RLP fills both sub-Bereich texts and the combined parent Bereich, each from its own
            // field, so neither overwrites the other.
            if (jahrgang.Bundesland == BundeslandType.RLP.Iso)
            {
                var data = RenvodorXmlReader.ReadExtension<RP_Zeugnis>(xmlZeugnis?.benotung);

                if (data != null)
                {
                    var rpData = data.Data;

                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Text = rpData.T_LernArbeitsverhalten;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Text = rpData.T_Sozialverhalten;

                    // Fall 1: RLP 2/3/4 -> nur 1. Bereich: 
                    zeugnis.GetBereich("sozialLernArbeitsverhalten")!.Text = rpData.T_LernArbeitsSozialverhalten;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_LernArbeitsSozialverhalten_Note);
                    // Competence item grades are rebuilt from two serialized fields, the grades
                    // and the item texts, and appended to the Bereich items. Every later KP field
                    // uses the same pattern.
                    zeugnis.GetBereich("sozialLernArbeitsverhalten")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_LernArbeitsSozialverhalten_KP, rpData.T_LernArbeitsSozialverhaltenItemText));

                    // Each subject follows one pattern: label or participation key where relevant,
                    // then Note and Text. Then come the text and note visibility overrides from
                    // the VOT and NOT codes, the competence items, and the protocol text as
                    // Zusatztext with its visibility.
                    zeugnis.GetBereich("religion")!.Label = ConverterExtension.OldToNewReligionLabel(rpData.RE_Religion_Ethik_Titel);
                    zeugnis.GetBereich("religion")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Religion_Ethik_Note);
                    zeugnis.GetBereich("religion")!.Text = rpData.T_Religion_Ethik;
                    zeugnis.GetBereich("religion")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Religion_Ethik_VOT);
                    zeugnis.GetBereich("religion")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Religion_Ethik_NOT);
                    zeugnis.GetBereich("religion")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Religion_Ethik_KP, rpData.T_Religion_EthikItemText));
                    // TeilnahmeBereichKey is set on the Fach rather than on the Bereich. GetFach
                    // is also asserted non-null.
                    zeugnis.GetFach("religion")!.TeilnahmeBereichKey = ConverterExtension.OldToNewReligionTeilnahmeTyp(rpData.EN_ReligionTeilnahmeTyp_Religion_Ethik_Teilnahme);
                    zeugnis.GetBereich("religion")!.Zusatztext = rpData.T_Religion_Ethik_Protokoll;
                    zeugnis.GetBereich("religion")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Religion_Ethik_ProtokollHidden);

                    zeugnis.GetBereich("deutsch")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Deutsch_Note);
                    zeugnis.GetBereich("deutsch")!.Text = rpData.T_Deutsch;
                    zeugnis.GetBereich("deutsch", "sprechenZuhoeren")!.Text = rpData.T_Deutsch_Sprechen_Zuhoeren;
                    zeugnis.GetBereich("deutsch", "lesen")!.Text = rpData.T_Deutsch_Lesen_UmgangTxtMedien;
                    zeugnis.GetBereich("deutsch", "texteVerfassen")!.Text = rpData.T_Deusch_Texte_Verfassen;
                    zeugnis.GetBereich("deutsch", "rechtschreiben")!.Text = rpData.T_Deutsch_Richtig_Schreiben;
                    zeugnis.GetBereich("deutsch", "spracheUntersuchen")!.Text = rpData.T_Deutsch_Sprache_Untersuchen;
                    zeugnis.GetBereich("deutsch")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Deutsch_VOT);
                    zeugnis.GetBereich("deutsch")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Deutsch_NOT);
                    zeugnis.GetBereich("deutsch")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Deutsch_KP, rpData.T_DeutschItemText));
                    zeugnis.GetBereich("deutsch")!.Zusatztext = rpData.T_Deutsch_Protokoll;
                    zeugnis.GetBereich("deutsch")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Deutsch_ProtokollHidden);

                    zeugnis.GetBereich("deutschSachunterricht")!.Text = rpData.T_Deutsch_Sachunterricht;

                    zeugnis.GetBereich("mathematik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Mathematik_Note);
                    zeugnis.GetBereich("mathematik")!.Text = rpData.T_Mathematik;
                    zeugnis.GetBereich("mathematik", "geometrie")!.Text = rpData.T_Mathe_Geometrie;
                    zeugnis.GetBereich("mathematik", "zahlenRechnen")!.Text = rpData.T_Mathe_Zahlen_Rechnen;
                    zeugnis.GetBereich("mathematik", "sachrechnenGroessen")!.Text = rpData.T_Mathe_Sachrechnen_Groessen;
                    zeugnis.GetBereich("mathematik")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Mathematik_VOT);
                    zeugnis.GetBereich("mathematik")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Mathematik_NOT);
                    zeugnis.GetBereich("mathematik")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Mathematik_KP, rpData.T_MathematikItemText));
                    zeugnis.GetBereich("mathematik")!.Zusatztext = rpData.T_Mathematik_Protokoll;
                    zeugnis.GetBereich("mathematik")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Mathematik_ProtokollHidden);

                    zeugnis.GetBereich("sachunterricht")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Sachunterricht_Note);
                    zeugnis.GetBereich("sachunterricht")!.Text = rpData.T_Sachunterricht;
                    zeugnis.GetBereich("sachunterricht")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Sachunterricht_VOT);
                    zeugnis.GetBereich("sachunterricht")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Sachunterricht_NOT);
                    zeugnis.GetBereich("sachunterricht")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Sachunterricht_KP, rpData.T_SachunterrichtItemText));
                    zeugnis.GetBereich("sachunterricht")!.Zusatztext = rpData.T_Sachunterricht_Protokoll;
                    zeugnis.GetBereich("sachunterricht")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Sachunterricht_ProtokollHidden);

                    zeugnis.GetBereich("musik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Musik_Note);
                    zeugnis.GetBereich("musik")!.Text = rpData.T_Musik;
                    zeugnis.GetBereich("musik")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Musik_VOT);
                    zeugnis.GetBereich("musik")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Musik_NOT);
                    zeugnis.GetBereich("musik")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Musik_KP, rpData.T_MusikItemText));
                    zeugnis.GetBereich("musik")!.Zusatztext = rpData.T_Musik_Protokoll;
                    zeugnis.GetBereich("musik")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Musik_ProtokollHidden);

                    zeugnis.GetBereich("sport")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Sport_Note);
                    zeugnis.GetBereich("sport")!.Text = rpData.T_Sport;
                    zeugnis.GetBereich("sport")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Sport_VOT);
                    zeugnis.GetBereich("sport")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Sport_NOT);
                    zeugnis.GetBereich("sport")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Sport_KP, rpData.T_SportItemText));
                    zeugnis.GetBereich("sport")!.Zusatztext = rpData.T_Sport_Protokoll;
                    zeugnis.GetBereich("sport")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Sport_ProtokollHidden);

                    zeugnis.GetBereich("bildendeKunst")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_BK_Textiles_Werken_Note);
                    zeugnis.GetBereich("bildendeKunst")!.Text = rpData.T_BK_Textiles_Werken;
                    zeugnis.GetBereich("bildendeKunst")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_BK_Textiles_Werken_VOT);
                    zeugnis.GetBereich("bildendeKunst")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_BK_Textiles_Werken_NOT);
                    zeugnis.GetBereich("bildendeKunst")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_BK_Textiles_Werken_KP, rpData.T_BK_Textiles_WerkenItemText));
                    zeugnis.GetBereich("bildendeKunst")!.Zusatztext = rpData.T_BK_Textiles_Werken_Protokoll;
                    zeugnis.GetBereich("bildendeKunst")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.BK_Textiles_Werken_ProtokollHidden);

                    zeugnis.GetBereich("musikSportBildendeKunst")!.Text = rpData.T_Musik_Sport_BK_Tex_Werk;

                    zeugnis.GetBereich("schrift")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Schrift_Note);
                    zeugnis.GetBereich("schrift")!.Text = rpData.T_Schrift;
                    // Schrift uses the DefaultTrue variant of the protocol-hidden converter,
                    // unlike the other subjects.
                    zeugnis.GetBereich("schrift")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHiddenDefaultTrue(rpData.Schrift_ProtokollHidden);

                    // Herkunftssprache visibility is taken directly from the taught flag, and its
                    // label is the language name from the old data. The second Herkunftssprache
                    // below repeats the same mapping.
                    zeugnis.GetBereich("herkunftssprache")!.IsVisibleOverride = rpData.Herkunftssprache_Unterrichtet;
                    zeugnis.GetBereich("herkunftssprache")!.Label = rpData.T_Herkunftssprache_Bezeichnung;
                    zeugnis.GetBereich("herkunftssprache")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Herkunftssprache_Note);
                    zeugnis.GetBereich("herkunftssprache")!.Text = rpData.T_Herkunftssprache;
                    zeugnis.GetBereich("herkunftssprache")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Herkunftssprache_VOT);
                    zeugnis.GetBereich("herkunftssprache")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Herkunftssprache_NOT);
                    zeugnis.GetBereich("herkunftssprache")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Herkunftssprache_KP, rpData.T_HerkunftsspracheItemText));
                    zeugnis.GetFach("herkunftssprache")!.TeilnahmeBereichKey = ConverterExtension.OldToNewHerkunftsspracheTeilnahmeTyp(rpData.EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache_Teilnahme);
                    zeugnis.GetBereich("herkunftssprache")!.Zusatztext = rpData.T_Herkunftssprache_Protokoll;
                    zeugnis.GetBereich("herkunftssprache")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Herkunftssprache_ProtokollHidden);

                    zeugnis.GetBereich("herkunftssprache2")!.IsVisibleOverride = rpData.Herkunftssprache2_Unterrichtet;
                    zeugnis.GetBereich("herkunftssprache2")!.Label = rpData.T_Herkunftssprache2_Bezeichnung;
                    zeugnis.GetBereich("herkunftssprache2")!.Note = ConverterExtension.OldToNewNoteMitSuffix(rpData.G_Herkunftssprache2_Note);
                    zeugnis.GetBereich("herkunftssprache2")!.Text = rpData.T_Herkunftssprache2;
                    zeugnis.GetBereich("herkunftssprache2")!.IsVisibleOverrideText = ConverterExtension.OldToNewVot(rpData.EN_VerbalOptionalTyp_Herkunftssprache2_VOT);
                    zeugnis.GetBereich("herkunftssprache2")!.IsVisibleOverrideNote = ConverterExtension.OldToNewNot(rpData.EN_VerbalOptionalTyp_Herkunftssprache2_NOT);
                    zeugnis.GetBereich("herkunftssprache2")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(rpData.T_Herkunftssprache2_KP, rpData.T_Herkunftssprache2ItemText));
                    zeugnis.GetFach("herkunftssprache2")!.TeilnahmeBereichKey = ConverterExtension.OldToNewHerkunftsspracheTeilnahmeTyp(rpData.EN_HerkunftsspracheTeilnahmeTyp_Herkunftssprache2_Teilnahme);
                    zeugnis.GetBereich("herkunftssprache2")!.Zusatztext = rpData.T_Herkunftssprache2_Protokoll;
                    zeugnis.GetBereich("herkunftssprache2")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(rpData.Herkunftssprache2_ProtokollHidden);

                    // Remaining Zeugnis-level fields. Nullable flags default to false, while texts
                    // and font size factors are copied as they are.
                    zeugnis.Content.Bemerkungen = rpData.T_Bemerkungen;
                    zeugnis.Content.AnlageTyp = ConverterExtension.OldToNewAnlageTyp(rpData.AT_AnlageTyp);
                    zeugnis.Content.Sprachenportfolio = ConverterExtension.OldToNewRPSprachenportfolioTyp(rpData.SS_Sprachenportfolio);
                    zeugnis.Content.BeteiligtePersonen = rpData.T_BeteiligtePersonen;
                    zeugnis.Content.BeteiligtePersonenVisibleOverride = ConverterExtension.OldToNewProtokollHidden(rpData.BeteiligtePersonen_ProtokollHidden);
                    zeugnis.Content.Protokolltext = rpData.T_Protokolltext;
                    zeugnis.Content.Ziel = rpData.T_Ziel;
                    zeugnis.Content.EmpfehlungRealschule = rpData.EmpfehlungRealIGS;
                    zeugnis.Content.EmpfehlungGymnasium = rpData.EmpfehlungGymnasium;
                    zeugnis.Content.Protokolldatum = ConverterExtension.DateToString(rpData.ProtokollDatum);
                    zeugnis.Content.GespraechsatzTyp = ConverterExtension.OldToNewGespraechsatzTyp(rpData.EN_GespraechSatzTyp_GespraechSatzTyp);
                    zeugnis.Content.SpsTyp = ConverterExtension.OldToNewSpsTyp(rpData.EN_SPSTyp_SPSTyp);
                    zeugnis.Content.UseKPProtokoll = rpData.UseKPProtokoll ?? false;
                    zeugnis.Content.AbgangUebergangsfrist = rpData.AbgangUebergangsfrist ?? false;
                    zeugnis.Content.KlassenbezeichnungUebergangsfrist = rpData.T_KlassenbezeichnungUebergangsfrist;
                    zeugnis.Content.FontSizeFactor = rpData.FontSizeFactor;
                    zeugnis.Content.AbgangszeugnisTyp = ConverterExtension.OldToNewAbgangszeugnisTyp(rpData.T_AbgangszeugnisTyp);
                    zeugnis.Content.SprachenportfolioSprache = ConverterExtension.OldToNewRPSprachenportfolioSprache(rpData.T_RLP_Sprachenportfolio);
                    zeugnis.Content.SpsText = rpData.T_SPSTyp_Frei_Text;
                    zeugnis.Content.UnterschriftSchuelerVisibleOverride = ConverterExtension.OldToNewProtokollHiddenDefaultTrue(rpData.Unterschrift_Schueler_ProtokollHidden);
                    zeugnis.Content.FontSizeFactorProtokoll = rpData.FontSizeFactor_Protokoll;
                    zeugnis.Content.AusnahmeVerbal = rpData.Ausnahme_Verbal ?? false;
                }
            }
            // Hessen maps the verbal assessment, head grades, subjects, intensive-class data and
            // two JSON lists of regular and voluntary subjects.
            if (jahrgang.Bundesland == BundeslandType.Hessen.Iso)
            {
                var data = RenvodorXmlReader.ReadExtension<HE_Zeugnis>(xmlZeugnis?.benotung);

                if (data != null)
                {
                    var heData = data.Data;

                    zeugnis.GetBereich("allgemeineBeurteilung")!.Text = heData.T_Verbalbeurteilung;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten")!.Text = heData.T_AVHSVH;

                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Note = ConverterExtension.OldToNewKopfnoteMitSuffix(heData.HG_Arbeitsverhalten);
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Text = heData.T_ArbeitsverhaltenText;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Note = ConverterExtension.OldToNewKopfnoteMitSuffix(heData.HG_Sozialverhalten);
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Text = heData.T_SozialverhaltenText;

                    zeugnis.GetBereich("sozialLernArbeitsverhalten")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(heData.T_AVHSVH_KP, heData.T_AVHSVHItemText));
                    // These overrides are tri-state. AnlageShown true forces the items visible,
                    // and false leaves the override null. Wahlunterricht_Hidden below works the
                    // other way round: true forces false, and false leaves null.
                    zeugnis.GetBereich("sozialLernArbeitsverhalten")!.IsVisibleOverrideItems = heData.AVHSVH_AnlageShown? true : null;

                    zeugnis.GetBereich("religion")!.Label = ConverterExtension.OldToNewHEReligionLabel(heData.RE_ReligionEthik);
                    zeugnis.GetBereich("religion")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Religion);
                    zeugnis.GetBereich("religion")!.Text = heData.T_ReligionText;

                    zeugnis.GetBereich("deutsch")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Deutsch);
                    zeugnis.GetBereich("deutsch")!.Text = heData.T_DeutschText;
                    zeugnis.GetBereich("deutsch", "sprechenZuhoeren")!.Text = heData.T_Deutsch_Sprechen_Zuhoeren;
                    zeugnis.GetBereich("deutsch", "sprechenZuhoeren")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(heData.T_Deutsch_Sprechen_Zuhoeren_KP, heData.T_Deutsch_Sprechen_ZuhoerenItemText));
                    zeugnis.GetBereich("deutsch", "sprechenZuhoeren")!.IsVisibleOverrideText = ConverterExtension.OldToNewHEVerbalOpt(heData.Deutsch_Sprechen_Zuhoeren_VerbalOpt);
                    zeugnis.GetBereich("deutsch", "texteVerfassen")!.Text = heData.T_Deusch_Texte_Verfassen;
                    zeugnis.GetBereich("deutsch", "texteVerfassen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(heData.T_Deusch_Texte_Verfassen_KP, heData.T_Deusch_Texte_VerfassenItemText));
                    zeugnis.GetBereich("deutsch", "texteVerfassen")!.IsVisibleOverrideText = ConverterExtension.OldToNewHEVerbalOpt(heData.Deusch_Texte_Verfassen_VerbalOpt);
                    zeugnis.GetBereich("deutsch", "lesen")!.Text = heData.T_Deutsch_Lesen_UmgangTxtMedien;
                    zeugnis.GetBereich("deutsch", "lesen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(heData.T_Deutsch_Lesen_UmgangTxtMedien_KP, heData.T_Deutsch_Lesen_UmgangTxtMedienItemText));
                    zeugnis.GetBereich("deutsch", "lesen")!.IsVisibleOverrideText = ConverterExtension.OldToNewHEVerbalOpt(heData.Deutsch_Lesen_UmgangTxtMedien_VerbalOpt);
                    zeugnis.GetBereich("deutsch", "spracheUntersuchen")!.Text = heData.T_Deutsch_Sprache_Untersuchen;
                    zeugnis.GetBereich("deutsch", "spracheUntersuchen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(heData.T_Deutsch_Sprache_Untersuchen_KP, heData.T_Deutsch_Sprache_UntersuchenItemText));
                    zeugnis.GetBereich("deutsch", "spracheUntersuchen")!.IsVisibleOverrideText = ConverterExtension.OldToNewHEVerbalOpt(heData.Deutsch_Sprache_Untersuchen_VerbalOpt);

                    zeugnis.GetBereich("sachunterricht")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Sachunterricht);
                    zeugnis.GetBereich("sachunterricht")!.Text = heData.T_SachunterrichtText;

                    zeugnis.GetBereich("mathematik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Mathematik);
                    zeugnis.GetBereich("mathematik")!.Text = heData.T_MathematikText;

                    zeugnis.GetBereich("bildendeKunst")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_KuWeGe);
                    zeugnis.GetBereich("bildendeKunst")!.Text = heData.T_KunstText;

                    zeugnis.GetBereich("musik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Musik);
                    zeugnis.GetBereich("musik")!.Text = heData.T_MusikText;

                    zeugnis.GetBereich("sport")!.Label = ConverterExtension.OldToNewHESportLabel(heData.T_SportTyp);
                    zeugnis.GetBereich("sport")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Sport);
                    zeugnis.GetBereich("sport")!.Text = heData.T_SportText;

                    zeugnis.GetBereich("fremdsprache")!.Label = heData.T_FremdspracheBezeichnung;
                    zeugnis.GetBereich("fremdsprache")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Fremdsprache);
                    zeugnis.GetBereich("fremdsprache")!.Text = heData.T_EinfFremdspracheText;

                    zeugnis.GetBereich("herkunftssprache")!.Label = heData.T_Herkunftssprachbezeichnung;
                    zeugnis.GetBereich("herkunftssprache")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_Herkunftssprache);
                    zeugnis.GetBereich("herkunftssprache")!.Text = heData.T_KursHerkunftsspracheText;
                    zeugnis.GetBereich("herkunftssprache")!.IsVisibleOverride = heData.Wahlunterricht_Hidden ? false : null;

                    zeugnis.GetBereich("sprachkompetenz")!.Text = heData.T_KursFörderSprachkompetenzText;

                    // Malformed JSON is logged together with its content, and the list stays
                    // empty. A JSON null leaves regelFaecher null, which the ?? [] in the loop
                    // turns into zero iterations.
                    List<HEFachNote> regelFaecher = [];
                    try
                    {
                        if (!string.IsNullOrEmpty(heData.T_IK_Regelunterricht))
                        {
                            regelFaecher = JsonConvert.DeserializeObject<List<HEFachNote>>(heData.T_IK_Regelunterricht);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, ex.Message + ", Content: " + heData.T_IK_Regelunterricht);
                    }
                    int index = 0;
                    // Each entry fills the next indexed regelfach Bereich, so two entries write
                    // indices 0 and 1. GetBereich is called twice per entry with the same index.
                    foreach (var item in regelFaecher ?? [])
                    {
                        zeugnis.GetBereich("regelfach", null, index)!.Label = item.Fach;
                        zeugnis.GetBereich("regelfach", null, index)!.Note = ConverterExtension.OldToNewNoteMitSuffix(item.Note);
                        index++;
                    }
                    List<HEFachNote> freiFaecher = [];
                    try
                    {
                        if (!string.IsNullOrEmpty(heData.T_IK_FreiwilligerUnterricht))
                        {
                            freiFaecher = JsonConvert.DeserializeObject<List<HEFachNote>>(heData.T_IK_FreiwilligerUnterricht);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, ex.Message + ", Content: " + heData.T_IK_FreiwilligerUnterricht);
                    }
                    // The index is reset so that voluntary subjects also start at 0 under their
                    // own Bereich key.
                    index = 0;
                    foreach (var item in freiFaecher ?? [])
                    {
                        zeugnis.GetBereich("freiwilligesFach", null, index)!.Label = item.Fach;
                        zeugnis.GetBereich("freiwilligesFach", null, index)!.Note = ConverterExtension.OldToNewNoteMitSuffix(item.Note);
                        index++;
                    }

                    zeugnis.GetBereich("deutschIntensiv", "zuhoeren")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_IK_Hoeren);
                    zeugnis.GetBereich("deutschIntensiv", "lesen")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_IK_Lesen);
                    zeugnis.GetBereich("deutschIntensiv", "sprechen")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_IK_Sprechen);
                    zeugnis.GetBereich("deutschIntensiv", "texteVerfassen")!.Note = ConverterExtension.OldToNewNoteMitSuffix(heData.G_IK_Schreiben);

                    zeugnis.Content.Beschraenkung = ConverterExtension.OldToNewBeschraenkungTyp(heData.BS_Beschraenkung);
                    zeugnis.Content.BeschraenkungAnlage = ConverterExtension.OldToNewBeschraenkungTyp(heData.BS_BeschraenkungAnlage);

                    zeugnis.Content.FontSizeFactor = heData.FontSizeFactor;
                    zeugnis.Content.FontSizeFactorAnlage = heData.FontSizeFactorAnlage;

                    zeugnis.Content.Bemerkungen = heData.T_Bemerkungen;

                    zeugnis.Content.Teilgenommen = heData.T_Teilgenommen;

                    {
                        // bereichNote and bereichText are the same Bereich. The AVSV type yields
                        // two flags, one for its note visibility and one for its text visibility.
                        var bereichNote = zeugnis.GetBereich("sozialLernArbeitsverhalten")!;
                        var bereichText = zeugnis.GetBereich("sozialLernArbeitsverhalten")!;
                        var (visibleNoten, visibleFreitext) = ConverterExtension.OldToNewHESlaTyp(heData.EN_AVSVTyp_AVSVTyp);
                        bereichNote.IsVisibleOverrideNote = visibleNoten;
                        bereichText.IsVisibleOverrideText = visibleFreitext;

                        zeugnis.Content.AnlageTyp = ConverterExtension.OldToNewHEAnlageTyp(heData.NAT_AnlageTyp, heData.EN_AnlageFormulartyp_AnlageFormulartyp);
                        zeugnis.Content.AnlageFreitext = heData.T_AnlageFreierText;
                        zeugnis.Content.BemerkungDeutschAnlage = heData.T_BemerkungDeutschAnlage;
                        zeugnis.Content.BemerkungAsvAnlage = heData.T_BemerkungAsvAnlage;
                        zeugnis.Content.SchulbesuchsjahrText = heData.T_SchulbesuchsjahrText;
                        zeugnis.Content.KlasseLerngruppe = heData.EN_KlasseLerngruppe_KlasseLerngruppe;
                        // A true Intensivklasse flag replaces the SchuelerTyp set from the common
                        // fields with Intensiv. False or null keeps the earlier value.
                        if (heData.Intensivklasse ?? false)
                        {
                            zeugnis.Content.SchuelerTyp = "Intensiv";
                        }
                        zeugnis.Content.IntensivklasseVon = ConverterExtension.DateToString(heData.IK_Von);
                        zeugnis.Content.IntensivklasseBis = ConverterExtension.DateToString(heData.IK_Bis);
                        zeugnis.Content.IntensivklasseTyp = heData.EN_IntensivKlasseKurs_IntensivKlasseKurs;
                        zeugnis.Content.KlassenstufeFlex = heData.T_KlassenstufeFlex;
                    }
                }
            }
            // NDS fills verbal texts and grades per subject and sub-area, Lernstand texts for
            // several areas, and an indexed list of subject texts.
            if (jahrgang.Bundesland == BundeslandType.NDS.Iso)
            {
                var data = RenvodorXmlReader.ReadExtension<NI_Zeugnis>(xmlZeugnis?.benotung);

                if (data != null)
                {
                    var niData = data.Data;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Text = niData.T_Arbeitsverhalten;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Text = niData.T_Sozialverhalten;



                    zeugnis.GetBereich("deutsch")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Deutsch_Note);
                    zeugnis.GetBereich("deutsch")!.Text = niData.T_Deutsch;

                    zeugnis.GetBereich("deutsch", "lesen")!.Text = niData.T_Deutsch_Lesen_Texte_Umgehen;
                    zeugnis.GetBereich("deutsch", "texteVerfassen")!.Text = niData.T_Deutsch_Schreiben_Texte_Verfassen;
                    zeugnis.GetBereich("deutsch", "sprechenZuhoeren")!.Text = niData.T_Deutsch_Sprechen_Zuhoeren;

                    zeugnis.GetBereich("mathematik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Mathematik_Note);
                    zeugnis.GetBereich("mathematik")!.Text = niData.T_Mathematik;
                    zeugnis.GetBereich("mathematik", "zahlenOperationen")!.Text = niData.T_Mathe_Zahlen_Operationen;
                    zeugnis.GetBereich("mathematik", "groessenMessen")!.Text = niData.T_Mathe_Groessen_Messen;
                    zeugnis.GetBereich("mathematik", "raumForm")!.Text = niData.T_Mathe_Raum_Form;

                    zeugnis.GetBereich("fremdsprache")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Fremdsprache_Note);
                    zeugnis.GetBereich("fremdsprache", "kommunikativeFertigkeiten")!.Text = niData.T_Fremdsprache_Kommunikative_Fertigkeiten;
                    zeugnis.GetBereich("fremdsprache", "verfuegungSprachlicheMittel")!.Text = niData.T_Fremdsprache_Verfuegung_Sprachliche_Mittel;
                    zeugnis.GetBereich("fremdsprache", "interkulturelleKompetenzen")!.Text = niData.T_Fremdsprache_Interkulturelle_Kompetenzen;
                    zeugnis.GetBereich("fremdsprache", "methodenkompetenzen")!.Text = niData.T_Fremdsprache_Methodenkompetenzen;

                    zeugnis.GetBereich("sachunterricht")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Sachunterricht_Note);
                    zeugnis.GetBereich("sachunterricht")!.Text = niData.T_Sachunterricht;
                    zeugnis.GetBereich("sachunterricht", "zeitGeschichte")!.Text = niData.T_Sachunterricht_Zeit_Geschichte;
                    zeugnis.GetBereich("sachunterricht", "gesellschaftPolitik")!.Text = niData.T_Sachunterricht_Gesellschaft_Politik;
                    zeugnis.GetBereich("sachunterricht", "raum")!.Text = niData.T_Sachunterricht_Raum;
                    zeugnis.GetBereich("sachunterricht", "natur")!.Text = niData.T_Sachunterricht_Natur;
                    zeugnis.GetBereich("sachunterricht", "technik")!.Text = niData.T_Sachunterricht_Technik;

                    zeugnis.GetBereich("religion")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Religion_Note);
                    zeugnis.GetBereich("religion")!.Text = niData.T_Religion;

                    zeugnis.GetBereich("musik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Musik_Note);
                    zeugnis.GetBereich("musik")!.Text = niData.T_Musik;

                    zeugnis.GetBereich("bildendeKunst")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Kunst_Note);
                    zeugnis.GetBereich("bildendeKunst")!.Text = niData.T_Kunst;

                    zeugnis.GetBereich("werken")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Werken_Note);
                    zeugnis.GetBereich("werken")!.Text = niData.T_Werken;

                    zeugnis.GetBereich("gestalten")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Gestalten_Note);
                    zeugnis.GetBereich("gestalten")!.Text = niData.T_Gestalten;

                    zeugnis.GetBereich("sport")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Sport_Note);
                    zeugnis.GetBereich("sport")!.Text = niData.T_Sport;

                    zeugnis.GetBereich("herkunftssprache")!.Note = ConverterExtension.OldToNewNoteMitSuffix(niData.G_Herkunftssprache_Note);
                    zeugnis.GetBereich("herkunftssprache")!.Label = niData.T_Herkunftssprache;

                    zeugnis.GetBereich("werteNormen")!.Text = niData.T_WerteNormen;

                    zeugnis.GetBereich("lernstandDeutsch", "hoerverstehen")!.Text = niData.T_Lernstand_Deutsch_HoerSehverstehen;
                    zeugnis.GetBereich("lernstandDeutsch", "lesen")!.Text = niData.T_Lernstand_Deutsch_Leseverstehen;
                    zeugnis.GetBereich("lernstandDeutsch", "texteVerfassen")!.Text = niData.T_Lernstand_Deutsch_Schreiben;
                    zeugnis.GetBereich("lernstandDeutsch", "muendlich")!.Text = niData.T_Lernstand_Deutsch_Muendlich;

                    zeugnis.GetBereich("lernstandEnglisch", "hoerverstehen")!.Text = niData.T_Lernstand_Englisch;
                    zeugnis.GetBereich("lernstandEnglisch", "sprechenZuhoeren")!.Text = niData.T_Lernstand_Englisch_Sprechen;
                    zeugnis.GetBereich("lernstandEnglisch", "lesen")!.Text = niData.T_Lernstand_Englisch_Leseverstehen;
                    zeugnis.GetBereich("lernstandEnglisch", "texteVerfassen")!.Text = niData.T_Lernstand_Englisch_Schreiben;
                    zeugnis.GetBereich("lernstandEnglisch", "sprachermittlung")!.Text = niData.T_Lernstand_Englisch_Sprachmittlung;

                    zeugnis.GetBereich("lernstandMathematik")!.Text = niData.T_Lernstand_Mathematik;
                    zeugnis.GetBereich("lernstandWeitereFaecher")!.Text = niData.T_Lernstand_WeitereFaecher;
                    zeugnis.GetBereich("lernstandMehrsprachigkeit")!.Text = niData.T_Lernstand_Mehrsprachigkeit;
                    zeugnis.GetBereich("lernstandMethodenkompetenzen")!.Text = niData.T_Lernstand_Methodenkompetenzen;

                    zeugnis.GetBereich("bericht")!.Text = niData.T_Freier_Text;
                    // Empty T_Fachtexte gives no entries, and a JSON null becomes an empty list.
                    // Malformed JSON throws from DeserializeObject out of this method and aborts
                    // the whole Jahrgang conversion.
                    List<NIFachText> fachTxts = !string.IsNullOrEmpty(niData.T_Fachtexte) ? JsonConvert.DeserializeObject<List<NIFachText>>(niData.T_Fachtexte) ?? [] : [];
                    var index = 0;
                    foreach (var fachTxt in fachTxts)
                    {
                        zeugnis.GetBereich("lernFach", null, index)!.Label = fachTxt.Fach;
                        zeugnis.GetBereich("lernFach", null, index)!.Text = fachTxt.Text;
                        index++;
                    }

                    // ?? binds tighter than ?:, so a null Berichtszeugnis counts as false. True
                    // gives Bericht; anything else gives null.
                    zeugnis.Content.NormalTyp = niData.Berichtszeugnis ?? false ? "Bericht" : null;
                    zeugnis.Content.LernTyp = niData.T_Lern_Typ;
                    // The value Fachtexte becomes null; any other T_Geistig_Typ value is kept.
                    zeugnis.Content.GeistigTyp = niData.T_Geistig_Typ == "Fachtexte" ? null : niData.T_Geistig_Typ;

                    zeugnis.Content.Arbeitsgemeinschaften = niData.T_Arbeitsgemeinschaften;
                    zeugnis.Content.Interessen = niData.T_Interessen;
                    zeugnis.Content.Bemerkungen = niData.T_Bemerkungen;
                    zeugnis.Content.Abgangsdatum = niData.T_AbgDatum;
                    zeugnis.Content.Abgangsschuljahr = niData.T_AbgSchuljahr;
                    zeugnis.Content.AnlageLernstandAktiv = niData.Lernstandsbeschreibung ?? false;
                    zeugnis.Content.FontSizeFactor = niData.FontSizeFactor;
                    zeugnis.Content.FontSizeFactorLernstand = niData.Lernstand_FontSizeFactor;

                    zeugnis.Content.LernstandEmpfehlungen = niData.T_Lernstand_Empfehlungen;
                    zeugnis.Content.LernstandSprachfoerderAm = niData.T_Lernstand_SprachfoerderAm;
                    zeugnis.Content.LernstandSprachfoerderart = niData.T_Lernstand_Sprachfoerderart;
                    zeugnis.Content.LernstandAufnahmeAm = niData.T_Lernstand_AufnahmeAm;
                    zeugnis.Content.BezeichnungPaedagogischerMitarbeiter = niData.T_Bezeichnung_PaedagogischerMitarbeiter;
                }
            }
            // BW writes behaviour texts, Beilage texts as Zusatztext with their visibility,
            // subject grades and competence items per sub-area.
            if (jahrgang.Bundesland == BundeslandType.BW.Iso)
            {
                var data = RenvodorXmlReader.ReadExtension<BW_Zeugnis>(xmlZeugnis?.benotung);

                if (data != null)
                {
                    var bwData = data.Data;

                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Text = bwData.T_Verhalten;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Zusatztext = bwData.T_Sozialverhalten_Beilage;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sozialverhalten")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Sozialverhalten_KP, bwData.T_SozialverhaltenItemText));

                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "arbeitsverhalten")!.Text = bwData.T_Arbeiten;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernverhalten")!.Text = bwData.T_Lernen;

                    // The general assessment text goes into the lernArbeitsverhalten sub-Bereich,
                    // together with the learning and working Beilage.
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Text = bwData.T_Allgemeine_Beurteilung;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten")!.Zusatztext = bwData.T_ArbeitenLernen_Beilage;
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "zusammenarbeit")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_ArbeitenLernen_Zusammenarbeit_KP, bwData.T_ArbeitenLernen_ZusammenarbeitItemText));
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "eigenstaendigesArbeiten")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_ArbeitenLernen_Eigenstaendig_KP, bwData.T_ArbeitenLernen_EigenstaendigItemText));
                    zeugnis.GetBereich("sozialLernArbeitsverhalten", "sorgfalt")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_ArbeitenLernen_Sorgfalt_KP, bwData.T_ArbeitenLernen_SorgfaltItemText));


                    zeugnis.GetBereich("deutsch")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Deutsch);
                    zeugnis.GetBereich("deutsch")!.Zusatztext = bwData.T_Deutsch_Beilage;
                    zeugnis.GetBereich("deutsch", "sprechenZuhoeren")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Deutsch_Sprechen_Zuhoeren_KP, bwData.T_Deutsch_Sprechen_ZuhoerenItemText));
                    zeugnis.GetBereich("deutsch", "texteVerfassen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Deutsch_Texte_Schreiben_KP, bwData.T_Deutsch_Texte_SchreibenItemText));
                    zeugnis.GetBereich("deutsch", "lesen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Deutsch_Lesen_KP, bwData.T_Deutsch_LesenItemText));
                    zeugnis.GetBereich("deutsch", "spracheUntersuchen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Deutsch_Sprache_Untersuchen_KP, bwData.T_Deutsch_Sprache_UntersuchenItemText));
                    zeugnis.GetBereich("deutsch", "rechtschreiben")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Deutsch_Rechtschreiben_KP, bwData.T_Deutsch_RechtschreibenItemText));
                    zeugnis.GetBereich("deutsch")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Deutsch_Beilage_ProtokollHidden);

                    zeugnis.GetBereich("mathematik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Mathematik);
                    zeugnis.GetBereich("mathematik")!.Zusatztext = bwData.T_Mathe_Beilage;
                    zeugnis.GetBereich("mathematik", "zahlen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Mathe_Zahlen_KP, bwData.T_Mathe_ZahlenItemText));
                    zeugnis.GetBereich("mathematik", "groessen")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Mathe_Groessen_KP, bwData.T_Mathe_GroessenItemText));
                    zeugnis.GetBereich("mathematik", "raum")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Mathe_Raum_KP, bwData.T_Mathe_RaumItemText));
                    zeugnis.GetBereich("mathematik", "daten")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Mathe_Daten_KP, bwData.T_Mathe_DatenItemText));
                    zeugnis.GetBereich("mathematik")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Mathe_Beilage_ProtokollHidden);

                    // The single fremdsprache Bereich takes its grade from G_Fremdsprache_Franz.
                    zeugnis.GetBereich("fremdsprache")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Fremdsprache_Franz);
                    zeugnis.GetBereich("fremdsprache")!.Zusatztext = bwData.T_Fremdsprache_Beilage;
                    zeugnis.GetBereich("fremdsprache")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Fremdsprache_KP, bwData.T_FremdspracheItemText));
                    zeugnis.GetBereich("fremdsprache")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Fremdsprache_Beilage_ProtokollHidden);

                    zeugnis.GetBereich("sachunterricht")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Mensch_Natur_Kultur);
                    zeugnis.GetBereich("sachunterricht")!.Zusatztext = bwData.T_Sachunterricht_Beilage;
                    zeugnis.GetBereich("sachunterricht")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Sachunterricht_KP, bwData.T_SachunterrichtItemText));
                    zeugnis.GetBereich("sachunterricht")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Sachunterricht_Beilage_ProtokollHidden);

                    zeugnis.GetBereich("musik")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Musik);
                    zeugnis.GetBereich("musik")!.Zusatztext = bwData.T_Musik_Beilage;
                    zeugnis.GetBereich("musik")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Musik_KP, bwData.T_MusikItemText));
                    zeugnis.GetBereich("musik")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Musik_Beilage_ProtokollHidden);

                    zeugnis.GetBereich("bildendeKunst")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Kunst_Werken);
                    zeugnis.GetBereich("bildendeKunst")!.Zusatztext = bwData.T_Kunst_Beilage;
                    zeugnis.GetBereich("bildendeKunst")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Kunst_KP, bwData.T_KunstItemText));
                    zeugnis.GetBereich("bildendeKunst")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Kunst_Beilage_ProtokollHidden);

                    zeugnis.GetBereich("sport")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Bewegung_Spiel_Sport);
                    zeugnis.GetBereich("sport")!.Zusatztext = bwData.T_Sport_Beilage;
                    zeugnis.GetBereich("sport")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Sport_KP, bwData.T_SportItemText));
                    zeugnis.GetBereich("sport")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Sport_Beilage_ProtokollHidden);

                    zeugnis.GetBereich("religion")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Religion);
                    zeugnis.GetBereich("religion")!.Zusatztext = bwData.T_Religion_Beilage;
                    zeugnis.GetBereich("religion")!.Items.AddRange(ConverterExtension.DeserializeKPItemBenotungen(bwData.T_Religion_KP, bwData.T_ReligionItemText));
                    zeugnis.GetBereich("religion")!.IsVisibleOverrideZusatztext = ConverterExtension.OldToNewProtokollHidden(bwData.Religion_Beilage_ProtokollHidden);

                    zeugnis.GetBereich("schrift")!.Note = ConverterExtension.OldToNewNoteMitSuffix(bwData.G_Schrift_Gestaltung);
                    zeugnis.GetBereich("schrift")!.Text = bwData.T_Schrift_Gestaltung_Text;

                    // The confession, the conversation request and the Beilage type are converted
                    // from their old codes.
                    zeugnis.Content.Religionsunterricht = ConverterExtension.OldToNewBWReligionsunterricht(bwData.EN_BWKonfession_Religion_Konfession);

                    zeugnis.Content.Hinweise = bwData.T_Hinweise;
                    zeugnis.Content.Bemerkungen = bwData.T_Bemerkungen;
                    zeugnis.Content.GespraechErwuenscht = ConverterExtension.OldToNewBWGespraechErwuenscht(bwData.N_Gespraech);
                    zeugnis.Content.FontSizeFactor = bwData.FontSizeFactor;
                    zeugnis.Content.FontSizeFactorBeilage = bwData.FontSizeFactorAnlage;
                    zeugnis.Content.BeilageTyp = ConverterExtension.OldToNewBWBeilageTyp(bwData.NAT_AnlageTyp);
                }
            }

            // Returned without UpdateContentString. ConvertJahrgang calls it before adding the
            // Zeugnis to its Zeugnissatz.
            return zeugnis;
        }
    }
}
