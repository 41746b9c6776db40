/*
 * Builds the transfer package for one Jahrgang and either returns it as a zip stream or uploads it
 * to the transfer server in exchange for a PIN. GetExportInfo only reads the current Zeugnissatz
 * to describe what would be exported. CreateExport loads the Jahrgang with its Zeugnissaetze,
 * Zeugnisse and Schueler and can drop the Zeugnisse of Schueler that were not selected. It then
 * converts the Jahrgang through XmlConverter into Jahrgang, Transfer, F and S XML plus a JSON
 * scope backup, encrypts the F, S and backup parts with the given password, and packs all five
 * into one zip. ExportToLocal returns that stream unchanged, while ExportToInternet posts it
 * through HttpUploader and reads the PIN from the reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PriraRen.Data.Tools;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Mapping;
using PriraRen.Server.Service;
using PriraRen.Server.Transfer.Xml;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Transfer.Export
{
    /// <summary>
    /// Result sent to the client; ExportTsInterface also gives it a generated TypeScript interface.
    /// The string properties start as empty strings, so a result that never fills them serializes
    /// them as "" rather than null.
    /// </summary>
    [ExportTsInterface]
    public class ExportResult
    {
        public string Text { get; set; } = string.Empty;
        public string Pin { get; set; } = string.Empty;

        public string Vorname { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string AktuellesZeugnis { get; set; } = string.Empty;

        public ExportResult()
        {
        }

        public ExportResult(ExportResultCode result)
        {
            Code = result;
        }

        /// <summary>
        /// Serialized as the enum member's name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportResultCode Code { get; set; }
        
        /// <summary>
        /// Excluded from both the JSON output and the generated TypeScript interface.
        /// </summary>
        [JsonIgnore]
        [TsIgnore]
        public Stream TransferFile { get; set; }
    }

    public class ExportService
    {
        private readonly ILogger<ExportService> _logger;
        private readonly IApplicationDbContext _context;
        private readonly JahrgangService _jahrgangService;
        private readonly XmlConverter _xmlConverter;

        public ExportService(ILogger<ExportService> logger,
                             IApplicationDbContext context,
            JahrgangService jahrgangService,  
            XmlConverter xmlConverter)
        {
            _logger = logger;
            _jahrgangService = jahrgangService;
            _xmlConverter = xmlConverter;
            _context = context;
        }

        /// <summary>
        /// Loads the Jahrgang with its Zeugnissaetze so GetCurrentZeugnissatz can choose among
        /// them. NoCurrentZeugnissatz is returned both when the Id matches no Jahrgang and when the
        /// Jahrgang has no current set.
        /// </summary>
        public ExportResult GetExportInfo(Guid idJahrgang)
        {
            var result = new ExportResult(ExportResultCode.Success);

            var jahrgang =
                _context.Jahrgaenge.Include(j => j.Zeugnissaetze).Where(j => j.Id == idJahrgang).FirstOrDefault();
            result.Code = ExportResultCode.Success;

            var zeugnissatz = jahrgang?.GetCurrentZeugnissatz();

            if (jahrgang != null && zeugnissatz != null)
            {
                
                // Halbjahr 0 gives "<Schuljahr> Halbjahreszeugnis Klasse: 4b", and any other
                // Halbjahr value gives Jahreszeugnis. A blank or whitespace Klassenbezeichnung
                // falls back to the Klassenstufe.
                var stringAktuellesZeugnis = $"{zeugnissatz.Schuljahr} {(zeugnissatz.Halbjahr == 0 ? @"Halbjahreszeugnis" : "Jahreszeugnis")} Klasse: {(string.IsNullOrWhiteSpace(zeugnissatz.Content.Klassenbezeichnung) ? zeugnissatz.Klassenstufe : zeugnissatz.Content.Klassenbezeichnung)}";
                result.AktuellesZeugnis = stringAktuellesZeugnis;
            }
            else
            {
                result.Code = ExportResultCode.NoCurrentZeugnissatz;
            }

            return result;
        }

        /// <summary>
        /// Same as CreateExport without a Schueler filter. The returned MemoryStream is left
        /// positioned at its end, so a reader must seek to the start first.
        /// </summary>
        public Stream ExportToLocal(Benutzer benutzer, string name, string vorname, string passwort, Guid idJahrgang)
        {            
            return CreateExport(benutzer, name, vorname, passwort, idJahrgang);
        }
        
        /// <summary>
        /// Exports a Jahrgang, optionally filtered by schuelerIds.
        /// </summary>
        /// <param name="benutzer"></param>
        /// <param name="name"></param>
        /// <param name="vorname"></param>
        /// <param name="passwort"></param>
        /// <param name="idJahrgang"></param>
        /// <param name="schuelerIds">If provided, only export Zeugnisse for these Schüler within the Jahrgang.</param>
        /// <returns></returns>
        public Stream CreateExport(Benutzer benutzer, string name, string vorname, string passwort, Guid idJahrgang, List<Guid> schuelerIds = null)
        {
            // Jahrgang holen
            var jahrgang = _context.Jahrgaenge
                                   .Include(j => j.Zeugnissaetze).ThenInclude(zs => zs.Zeugnisse).ThenInclude(j => j.Schueler)
                                   .Where(j => j.Id == idJahrgang).FirstOrDefault();

            // An unknown Id reaches the client as a ClientException rather than producing an empty
            // zip.
            if (jahrgang == null)
            {
                throw new ClientException("Der Jahrgang wurde nicht gefunden");
            }

            // If schuelerIds are provided, filter Zeugnisse in the Jahrgang
            if (schuelerIds != null && schuelerIds.Count > 0)
            {
                // Removal happens on the loaded collections before any conversion, so every later
                // step, the XML files and the JSON backup alike, sees only the selected Schueler.
                // Zeugnisse without a Schueler are dropped too. A null or empty list keeps
                // everything.
                foreach (var zeugnissatz in jahrgang.Zeugnissaetze)
                {
                    // ToList collects the matches first, because removing from Zeugnisse while
                    // enumerating that same collection would throw.
                    var zeugnisseToRemove = zeugnissatz.Zeugnisse.Where(z => z.Schueler == null || !schuelerIds.Contains(z.Schueler.Id)).ToList();
                    foreach (var z in zeugnisseToRemove)
                    {
                        zeugnissatz.Zeugnisse.Remove(z);
                    }
                }
            }

            // Backing store for the zip; it has to outlive the ZipArchive, which is why the
            // archive below is opened with leaveOpen.
            var memStream = new MemoryStream();

            // erzeuge die zip-Datei
            var jahrgangData = _xmlConverter.ConvertToJahrgangXml(jahrgang, name, vorname);
            var jahrgangXmlStream = RenvodorXmlWriter.WriteJahrgangXml(jahrgangData);
            
            var transferItemData = _xmlConverter.CreateTransferXml(passwort, benutzer, jahrgang);
            var transferXmlStream = RenvodorXmlWriter.WriteTransferXml(transferItemData);

            // FZeugnis-Dateien erstellen
            var fDs = _xmlConverter.ConvertToFxml(jahrgang, benutzer);
            var fXmlStream = RenvodorXmlWriter.WriteFxml(fDs);
            var fStr = string.Empty;
            // Reads the whole F XML back as UTF-8 text because Encrypt takes a string. Disposing
            // the reader also disposes fXmlStream.
            using (var sr = new StreamReader(fXmlStream, Encoding.UTF8))
            {
                fStr = sr.ReadToEnd();
            }
            // The F file is stored encrypted with the export password, the same password that is
            // handed to CreateTransferXml.
            var fbytEnc = StringEncryptionHelper.Encrypt(fStr, passwort, 1);
            var memStreamF = new MemoryStream(fbytEnc);

            // SZeugnis-Dateien erstellen
            var sDs = _xmlConverter.ConvertToSxml(jahrgang);
            var sXmlStream = RenvodorXmlWriter.WriteSxml(sDs);
            var sStr = string.Empty;
            using (var sr = new StreamReader(sXmlStream, Encoding.UTF8))
            {
                sStr = sr.ReadToEnd();
            }
            var sbytEnc = StringEncryptionHelper.Encrypt(sStr, passwort, 1);
            var memStreamS = new MemoryStream(sbytEnc);

            // Backup 
            var backupString = JsonConvert.SerializeObject(jahrgang.ToScopeIncludeZeugnisse(), Formatting.Indented, 
                new JsonSerializerSettings {
                    ContractResolver = new BackupJsonContractResolver()
                });

            // With leaveOpen true, memStream stays usable after the archive is disposed. Disposal
            // at the end of this block writes the zip's central directory, so the stream only
            // holds a valid zip once the block has ended.
            using (var archive = new ZipArchive(memStream, ZipArchiveMode.Create, true))
            {
                // Standard-Zeugnis
                // erzeuge die Einträge in der Zip-Datei
                var fileInArchive = archive.CreateEntry("Jahrgang.xml");
                using (var entryStream = fileInArchive.Open())
                {
                    // Jahrgang.xml and Transfer.xml go into the zip as plain XML; only the F, S
                    // and backup entries are encrypted.
                    jahrgangXmlStream.CopyTo(entryStream);
                }

                var transferInArchive = archive.CreateEntry("Transfer.xml");
                using (var entryStream = transferInArchive.Open())
                {
                    transferXmlStream.CopyTo(entryStream);
                }

                // FZeugnis
                var fileInArchiveF = archive.CreateEntry("Jahrgang.fxml");
                using (var entryStream = fileInArchiveF.Open())
                {
                    // memStreamF was built from a byte array, so it starts at position zero and is
                    // copied in full.
                    memStreamF.CopyTo(entryStream);
                }

                // SZeugnis
                var fileInArchiveS = archive.CreateEntry("Jahrgang.sxml");
                using (var entryStream = fileInArchiveS.Open())
                {
                    memStreamS.CopyTo(entryStream);
                }
                
                // Scope-Backup (mit Zeugnissen)
                var entryInArchive = archive.CreateEntry(FzConfig.JahrgangScopeFilename);
                using (var entryStream = entryInArchive.Open())
                {
                    // The backup JSON is encrypted with the same password and written directly
                    // into the entry as raw bytes.
                    var bytesEncodedPwd = StringEncryptionHelper.Encrypt(backupString, passwort, 1);
                    entryStream.Write(bytesEncodedPwd, 0, bytesEncodedPwd.Length);
                }
            }

            return memStream;
        }

        /// <summary>
        /// Builds the same zip, applying the optional Schueler filter. It posts the zip as
        /// multipart field transferfile under a random .tmp filename, with the Kundennummer in
        /// field kundennr. A reply such as "PIN:4711" yields Pin "4711" with Code Success; any
        /// other text gives NoPin, and a null reply gives UploaderNull. Exceptions from building or
        /// uploading are not caught here.
        /// </summary>
        public ExportResult ExportToInternet(Benutzer benutzer, string name, string vorname, string passwort, 
            Guid idJahrgang, string kundennummer, List<Guid> schuelerIds)
        {
            var result = new ExportResult(ExportResultCode.Success);

            // FileStream erzeugen
            var fileStream = CreateExport(benutzer, name, vorname, passwort, idJahrgang, schuelerIds);

            // NameValue für http-upload (Kundennr, Name)
            var nvc = new System.Collections.Specialized.NameValueCollection();
            nvc.Add("kundennr", kundennummer);

            // Zufälligen Filename generieren
            var randomFileName = Guid.NewGuid().ToString() + ".tmp";

            // HTTP-upload
            var fbResult = HttpUploader.HttpUploadStream(FzConfig.TransferUploadUrl,
                fileStream,
                randomFileName,
                "transferfile",
                "application/x-zip-compressed",
                nvc);

            if (fbResult != null)
            {
                // Wenn Pin zurückkommt 
                if (fbResult.StartsWith("PIN:"))
                {
                    var pin = fbResult.Substring(4);

                    result.Pin = pin;
                }
                else
                {
                    result.Code = ExportResultCode.NoPin;
                }
            }
            else
            {
                result.Code = ExportResultCode.UploaderNull;
            }

            return result;
        }
    }
}
