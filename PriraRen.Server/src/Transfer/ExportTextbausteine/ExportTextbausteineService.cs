/*
 * Uploads a user's Textbausteine to the transfer server and queries what was uploaded earlier for
 * a Kundennummer. CreateExport zips the Textbausteine owned by the Benutzer under his
 * Kundennummer, one entry per Feld. ExportToInternet uploads that zip through HttpUploader and
 * maps the server reply to an ExportTbResultCode. GetExportInfo fetches a plain-text info reply
 * and splits it into upload time and origin. Both result methods turn exceptions into result
 * codes, putting the exception message in Text instead of throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;
using PriraRen.Server.Transfer.Export;
using PriraRen.Server.Transfer.ImportTextbausteine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Transfer.ExportTextbausteine
{
    /// <summary>
    /// Client-facing result with a generated TypeScript interface. Text and UploadedTbInfo are
    /// optional there and stay null unless a path sets them.
    /// </summary>
    [ExportTsInterface]
    public class ExportTbResult
    {
        public ExportTbResult()
        {
        }

        public ExportTbResult(ExportTbResultCode result)
        {
            Code = result;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public ExportTbResultCode Code { get; set; }

        [TsOptional]
        public string Text { get; set; }

        [TsOptional]
        public UploadedTbInfo UploadedTbInfo { get; set; }

        [JsonIgnore]
        [TsIgnore]
        public Stream TransferFile { get; set; }
    }

    public class ExportTextbausteineService
    {
        private readonly IApplicationDbContext _context;

        public ExportTextbausteineService(IApplicationDbContext context)
        {
            _context = context;
        }
        
        [SuppressMessage("ReSharper", "SpecifyACultureInStringConversionExplicitly")]
        public async Task<ExportTbResult> GetExportInfo(Benutzer benutzer, string kundennummer)
        {
            // Starts with the enum's default Code; every path below assigns a Code explicitly.
            var result = new ExportTbResult();

            try
            {
                var tbInfo = new UploadedTbInfo();

                // PHP-Info einlesen
                var requestString = string.Format(FzConfig.TextbausteinInfoUrl, kundennummer);
                
                // The Kundennummer is inserted into the configured URL with string.Format, so that
                // URL needs a {0} placeholder.
                var webResultString = await HttpService.Instance.HttpClient.GetStringAsync(requestString);

                // evtl. Info erzeugen
                if (webResultString?.Length > 1)
                {
                    // The reply is read line by line: the first line becomes UploadTime and the
                    // second UploadOrigin. A reply of zero or one character counts as NoData.
                    tbInfo.UploadTime = webResultString.Split('\n')[0];
                    tbInfo.UploadOrigin = webResultString.Split('\n')[1];

                    result.UploadedTbInfo = tbInfo;
                    result.Code = ExportTbResultCode.Success;
                }
                else
                {
                    result.Code = ExportTbResultCode.NoData;
                }
            }
            catch (Exception e)
            {
                // bei not found -> keine Fehlermeldung, sondern extra Meldung
                var statusCode = e.GetType() == typeof(WebException)
                    ? (((WebException)e).Response as HttpWebResponse)?.StatusCode
                    : (e as System.Net.Http.HttpRequestException)?.StatusCode;
                // The status comes from a WebException's response or, for HttpClient, from
                // HttpRequestException.StatusCode; the WebException check compares exact types. A
                // 404 is reported as NoData with a message, and any other failure as Fail carrying
                // the exception text.
                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.Text = "Es wurden keine Textbausteine zu dieser Lizenz gefunden";
                    result.Code = ExportTbResultCode.NoData;
                }
                else
                {
                    result.Text = e.Message;
                    result.Code = ExportTbResultCode.Fail;
                }
            }

            return result;
        }

        public Stream CreateExport(Benutzer benutzer)
        {
            // Only rows owned by this Benutzer and stored under his current Kundennummer are
            // exported.
            var userTbs = _context.BenutzerTextbausteine.Where(tb => tb.BesitzerId == benutzer.Id && 
                                                                     tb.Kundennummer == benutzer.Kundennummer).ToList();
            if (userTbs.Any())
            {
                var memStream = new MemoryStream();
                // leaveOpen keeps memStream alive after disposal writes the zip directory. A zip
                // with at least one entry therefore always has a nonzero length.
                using (var archive = new ZipArchive(memStream, ZipArchiveMode.Create, true))
                {
                    foreach (var textbaustein in userTbs)
                    {
                        // The Feld value becomes the entry name, and Inhalt is written as UTF-8
                        // bytes.
                        var zipArchiveEntry = archive.CreateEntry(textbaustein.Feld);

                        using (var entryStream = zipArchiveEntry.Open())
                        {
                            entryStream.Write(Encoding.UTF8.GetBytes(textbaustein.Inhalt));
                        }
                    }
                }

                return memStream;
            }

            // With no Textbausteine the result is an empty stream; ExportToInternet relies on its
            // zero length to report NoData.
            return new MemoryStream();
        }
        
        [SuppressMessage("ReSharper", "SpecifyACultureInStringConversionExplicitly")]
        public ExportTbResult ExportToInternet(Benutzer benutzer)
        {
            var result = new ExportTbResult(ExportTbResultCode.Success); 

            try
            {
                // FileStream erzeugen
                var tbFileStream = CreateExport(benutzer);

                // There are three outcomes: a nonempty zip is uploaded, an empty stream is NoData,
                // and a null stream is FailCreateFStream.
                if ((tbFileStream != null) && (tbFileStream.Length > 0))
                {
                    // NameValue für http-upload (Kundennr, Name)
                    var nvc = new System.Collections.Specialized.NameValueCollection();
                    // Sent as extra form fields ahead of the file part.
                    nvc.Add("kundennr", benutzer.Kundennummer);
                    nvc.Add("upload-origin", benutzer.Benutzername);

                    // Zufälligen Filename generieren
                    var randomFilename = System.Guid.NewGuid().ToString() + ".tmp";

                    // HTTP-upload
                    var fbResult = HttpUploader.HttpUploadStream(FzConfig.TextbausteinUploadUrl, 
                                                             tbFileStream, 
                                                             randomFilename, 
                                                             "textbausteine", 
                                                             "application/octet-stream", 
                                                             nvc);
                    // Any reply that is empty or does not start with OK is passed back in Text
                    // with FailUnknownUploadError. Exceptions from the upload, including HTTP
                    // error statuses, end in the catch below as Fail.
                    if (String.IsNullOrEmpty(fbResult) || (!fbResult.StartsWith("OK")))
                    {
                        result.Code = ExportTbResultCode.FailUnknownUploadError;
                        result.Text = fbResult;
                    }
                    else
                        result.Code = ExportTbResultCode.Success;
                }
                else if ((tbFileStream != null) && (tbFileStream.Length == 0))
                {
                    result.Code = ExportTbResultCode.NoData;
                    result.Text = "Es sind keine Textbausteine zum exportieren vorhanden.";
                }
                else
                {
                    result.Code = ExportTbResultCode.FailCreateFStream;
                }
            }
            catch (Exception e)
            {
                result.Code = ExportTbResultCode.Fail;
                result.Text = e.Message;
            }

            return result;
        }
    }
}
