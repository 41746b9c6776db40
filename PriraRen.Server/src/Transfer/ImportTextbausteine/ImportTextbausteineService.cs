/*
 * Imports a user's BenutzerTextbaustein records from zip archives from three sources: a download
 * from a configured URL keyed by the user's Kundennummer, an uploaded file stored as a
 * TransferFile, and a migration archive handed in by the caller. Each zip entry becomes one text
 * block, named by the entry's file name and holding the entry's text, and is passed to
 * TextbausteinService.AppendOrInsertTextbaustein. Unless appending, the user's existing blocks are
 * removed first. The manual path needs SaveTextbausteinFile to run first, since that call returns
 * the TransferId the import later looks up. The import and info methods report errors through
 * ImportTbResult instead of throwing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Controllers;
using PriraRen.Server.Service;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;

namespace PriraRen.Server.Transfer.ImportTextbausteine
{
    public class ImportTextbausteineService
    {
        private readonly TextbausteinService _textbausteineService;
        private readonly IApplicationDbContext _context;

        public ImportTextbausteineService(TextbausteinService textbausteineService, IApplicationDbContext context)
        {
            _textbausteineService = textbausteineService;
            _context = context;
        }
        public async Task<ImportTbResult> ImportTextbausteineFromInternet(Benutzer benutzer, bool append)
        {
            var result = new ImportTbResult();
            try
            {
                var url = string.Format(FzConfig.TextbausteinDlUrl, benutzer.Kundennummer);
                // The whole archive is downloaded into memory before anything else happens, so a
                // failed download lands in the catch before any existing text blocks are removed.
                byte[] data = await HttpService.Instance.HttpClient.GetByteArrayAsync(url);

                if (!append)
                {
                    _textbausteineService.RemoveAllBenutzerTextbausteine(benutzer);
                }

                var stream = new MemoryStream(data);
                stream.Seek(0, SeekOrigin.Begin);
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    // Entry.Name is only the last path segment, so an entry "Briefe/Gruss.txt" is
                    // stored under the short name "Gruss.txt".
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        using Stream entryStream = entry.Open();
                        using StreamReader reader = new StreamReader(entryStream);
                        string shortName = entry.Name;
                        // StreamReader without an explicit encoding reads UTF-8 and honours a byte
                        // order mark if present.
                        string content = reader.ReadToEnd();
                        BenutzerTextbaustein textbaustein = new BenutzerTextbaustein(benutzer, shortName, content);
                        _textbausteineService.AppendOrInsertTextbaustein(textbaustein, benutzer);
                    }
                }
                // Success is set only after every entry has been handed to the text block service.
                result.Code = ImportTbResultCode.Success;
            }
            catch (Exception e)
            {
                result.Code = ImportTbResultCode.Fail;
                result.Text = e.Message;
            }
            return result;
        }

        public ImportTbResult ImportTextbausteineFromManuell(Benutzer benutzer, Guid transferId, bool append)
        {
            var result = new ImportTbResult();
            try
            {
                // First throws when no transfer file matches both the id and the owner, so an id
                // belonging to another user ends up in the catch as Fail.
                var transferData = _context.TransferFiles
                    .First(t => t.Id == transferId && t.BesitzerId == benutzer.Id);
                if (!append)
                {
                    _textbausteineService.RemoveAllBenutzerTextbausteine(benutzer);
                }
                using (MemoryStream stream = new MemoryStream(transferData.TransferData))
                {
                    using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            Stream entryStream = entry.Open();
                            StreamReader reader = new StreamReader(entryStream);
                            string shortName = entry.Name;
                            string content = reader.ReadToEnd();
                            BenutzerTextbaustein textbaustein =
                                new BenutzerTextbaustein(benutzer, shortName, content);
                            _textbausteineService.AppendOrInsertTextbaustein(textbaustein, benutzer);
                        }
                    }
                }
                //clean up, delete transferfile
                _context.Remove(transferData);
                // The transfer file is removed only after all entries were imported; an exception
                // before this point leaves it stored. If SaveChanges throws, the catch overwrites
                // Success with Fail.
                result.Code = ImportTbResultCode.Success;
                _context.SaveChanges();
            }
            catch (Exception e)
            {
                result.Code = ImportTbResultCode.Fail;
                result.Text = e.Message;
            }
            return result;
        }

        public ImportTbResult ImportTextbausteineFromMigration(Benutzer benutzer, ZipArchive archive)
        {
            var result = new ImportTbResult();
            try
            {
                // Migration always replaces the user's text blocks; there is no append option
                // here.
                _textbausteineService.RemoveAllBenutzerTextbausteine(benutzer);
                // StartsWith is case-sensitive here, so only entries whose full path begins with
                // "Textbausteine", for example "Textbausteine/Brief.txt", are imported. The
                // archive belongs to the caller and is not disposed here.
                var tbEntries = archive.Entries.Where(e => e.FullName.StartsWith("Textbausteine"));
                foreach (ZipArchiveEntry entry in tbEntries)
                {
                    using Stream entryStream = entry.Open();
                    using StreamReader reader = new StreamReader(entryStream);
                    string shortName = entry.Name;
                    string content = reader.ReadToEnd();
                    BenutzerTextbaustein textbaustein = new BenutzerTextbaustein(benutzer, shortName, content);
                    _textbausteineService.AppendOrInsertTextbaustein(textbaustein, benutzer);
                }
                result.Code = ImportTbResultCode.Success;
            }
            catch (Exception e)
            {
                result.Code = ImportTbResultCode.Fail;
                result.Text = e.Message;
            }
            return result;
        }
        
        public async Task<ImportTbResult> GetServerTbInfos(Benutzer benutzer)
        {
            var result = new ImportTbResult();
            try
            { 
                var tbInfo = new UploadedTbInfo();
                var url = string.Format(FzConfig.TextbausteinInfoUrl, benutzer.Kundennummer);
                var htmlResult = await HttpService.Instance.HttpClient.GetStringAsync(url);
                // A response of zero or one character is treated as no uploaded text blocks.
                if (htmlResult?.Length > 1)
                {
                    // The response is expected to hold the upload time on its first line and the
                    // origin on its second, so "T\nO" gives UploadTime "T" and UploadOrigin "O". A
                    // response without a newline makes index 1 throw, and the catch reports that
                    // as Fail.
                    tbInfo.UploadTime = htmlResult.Split('\n')[0];
                    tbInfo.UploadOrigin = htmlResult.Split('\n')[1];
                    result.UploadedTbInfo = tbInfo;
                    result.Code = ImportTbResultCode.Success;
                }
                else
                {
                    result.Code = ImportTbResultCode.NoData;
                }
            }
            catch(Exception e)
            {
                // Reads the HTTP status either from a WebException's response or from
                // HttpRequestException.StatusCode; for other exceptions it is null and the result
                // is Fail.
                var statusCode = e.GetType() == typeof(WebException)
                    ? (((WebException)e).Response as HttpWebResponse)?.StatusCode
                    : (e as HttpRequestException)?.StatusCode;
                // A 404 is not treated as an error: it means no text blocks exist for this
                // license, so the result is NoData with a user-facing German message.
                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.Text = "Es wurden keine Textbausteine zu dieser Lizenz gefunden";
                    result.Code = ImportTbResultCode.NoData;
                }
                else
                {                    
                    result.Text = e.Message;
                    result.Code = ImportTbResultCode.Fail;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the whole upload into memory and stores it as a TransferFile owned by the user.
        /// Its Id is read after SaveChanges and returned as TransferId for a later
        /// ImportTextbausteineFromManuell call. This method has no catch, so its exceptions reach
        /// the caller.
        /// </summary>
        public ImportTbResult SaveTextbausteinFile(IFormFile file, string fileName, Benutzer benutzer)
        {
            var result = new ImportTbResult();
            var transf = new TransferFile();
            transf.BesitzerId = benutzer.Id;
            using(MemoryStream ms = new MemoryStream())
            {
                file.CopyTo(ms);
                byte[] data = ms.ToArray();
                transf.TransferData = data;
                _context.Add(transf);
                _context.SaveChanges();
                result.TransferId = transf.Id;
                result.Code = ImportTbResultCode.Success;
            }
            return result;
        }
    }

    /// <summary>
    /// Exported as a TypeScript interface through TypeGen; Text, UploadedTbInfo and TransferId are
    /// optional on the client side.
    /// </summary>
    [TypeGen.Core.TypeAnnotations.ExportTsInterface]
    public class ImportTbResult
    {        
        public static ImportTbResultCode NoData { get; internal set; }
        /// <summary>
        /// Serialized as the enum member name rather than its number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ImportTbResultCode Code { get; set; }
        [TypeGen.Core.TypeAnnotations.TsOptional]
        public string Text { get; set; }
        [TypeGen.Core.TypeAnnotations.TsOptional]
        public UploadedTbInfo UploadedTbInfo { get; set; }
        /// <summary>
        /// Set only by SaveTextbausteinFile.
        /// </summary>
        [TypeGen.Core.TypeAnnotations.TsOptional]
        public Guid? TransferId { get; internal set; }
    }

    /// <summary>
    /// Carries the two lines of the server's info response as unparsed strings.
    /// </summary>
    [TypeGen.Core.TypeAnnotations.ExportTsInterface]
    public class UploadedTbInfo
    {
        [TypeGen.Core.TypeAnnotations.TsOptional]
        public string UploadTime { get; set; }
        [TypeGen.Core.TypeAnnotations.TsOptional]
        public string UploadOrigin { get; set; }
    }
}
