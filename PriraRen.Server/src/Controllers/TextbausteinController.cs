/*
 * HTTP endpoints for a user's text modules: reading own verbal and Intelli texts, saving one
 * field, importing from the internet or from an uploaded or transferred file, and exporting. Each
 * endpoint resolves the current user from the HttpContext through GetBenutzer. Post and every
 * import and export endpoint first call EnsureWritable with a customer number and a German action
 * description, so that check runs before any service work. The two single-field read endpoints
 * catch all exceptions, log them and return an empty result. The other endpoints let exceptions
 * propagate.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Service;
using PriraRen.Server.Transfer.ExportTextbausteine;
using PriraRen.Server.Transfer.ImportTextbausteine;
using PriraRen.Server.Verbalbeurteilung;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Web;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class TextbausteinController : ControllerBase
    {
        private readonly ILogger<TextbausteinController> _logger;
        private readonly ImportTextbausteineService _importTextbausteineService;
        private readonly ExportTextbausteineService _exportTextbausteineService;
        private readonly TextbausteinService _textbausteinService;
        private readonly LicenseRestrictionService _licenseRestrictionService;

        public TextbausteinController(ILogger<TextbausteinController> logger,
            ImportTextbausteineService importTextbausteineService,
            ExportTextbausteineService exportTextbausteineService,
            TextbausteinService textbausteinService,
            LicenseRestrictionService licenseRestrictionService)
        {
            _logger = logger;
            _importTextbausteineService = importTextbausteineService;
            _exportTextbausteineService = exportTextbausteineService;
            _textbausteinService = textbausteinService;
            _licenseRestrictionService = licenseRestrictionService;
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("getEigeneVerbalTexte")]
        public BenutzerTextbaustein[] GetEigeneVerbalTexte(string felder)
        {
            try
            {
                var user = HttpContext.GetBenutzer();

                // felder is passed through unchanged; how it selects fields is decided by
                // TextbausteinService.
                return _textbausteinService.GetEigeneVerbaltexte(user, felder);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Lesen eigener Verbal-Textbausteine für Nutzer {User} und Felder {felder}", HttpContext.GetBenutzer().Benutzername, felder);
                // An empty array is returned on any failure, so the client cannot tell an error
                // from having no texts.
                return [];
            }
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("getIntelliTexte")]
        public ActionResult<string> GetIntelliTexte(string feld)
        {
            try
            {
                var user = HttpContext.GetBenutzer();

                // Returns the Inhalt of the entry for feld as JSON text. The ?. operator turns a
                // missing entry into null before serializing.
                return JsonConvert.SerializeObject(_textbausteinService.Get(user, feld)?.Inhalt)?? string.Empty;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Lesen eigener Intelli-Textbausteine für Nutzer {User} und Feld {feld}", HttpContext.GetBenutzer().Benutzername, feld);
                return string.Empty;
            }
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("getAll")]
        public BenutzerTextbaustein[] GetAll()
        {
            var user = HttpContext.GetBenutzer();

            // Unlike the two endpoints above, errors here are not caught.
            return this._textbausteinService.GetAll(user);
        }

        [HttpPost]
        [RenvodorAuthorize]
        [Route("post")]
        public void Post(string feld, [FromBody]string items)
        {
            // The license check uses the caller's own customer number and runs before the body is
            // decoded or saved.
            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Das Bearbeiten von Textbausteinen");

            var user = HttpContext.GetBenutzer();

            // The body arrives as a URL-encoded string and is decoded before it is handed to the
            // service.
            _textbausteinService.UpdateTextbaustein(user, feld, HttpUtility.UrlDecode(items));
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("checkImportTextbausteine")]
        public async Task<ImportTbResult> CheckImportTextbausteine()
        {
            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Import von Textbausteinen");

            return await this._importTextbausteineService.GetServerTbInfos(HttpContext.GetBenutzer());
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("importInternetAppend")]
        public async Task<ImportTbResult> ImportInternetAppend()
        {
            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Import von Textbausteinen");

            // The boolean argument selects between the append variant (true) and the override
            // variant (false) of the same import, matching the route names.
            return await this._importTextbausteineService.ImportTextbausteineFromInternet(HttpContext.GetBenutzer(), true);
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("importInternetOverride")]
        public async Task<ImportTbResult> ImportInternetOverride()
        {
            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Import von Textbausteinen");

            return await this._importTextbausteineService.ImportTextbausteineFromInternet(HttpContext.GetBenutzer(), false);
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("importManuellAppend")]
        public ImportTbResult ImportManuellAppend(string transferId)
        {
            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Import von Textbausteinen");

            // new Guid throws for a missing or malformed transferId before any import starts.
            return this._importTextbausteineService.ImportTextbausteineFromManuell(HttpContext.GetBenutzer(), new Guid(transferId), true);
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("importManuellOverride")]
        public ImportTbResult ImportManuellOverride(string transferId)
        {
            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Import von Textbausteinen");

            return this._importTextbausteineService.ImportTextbausteineFromManuell(HttpContext.GetBenutzer(), new Guid(transferId), false);
        }

        /// <summary>
        /// The 10 MB request limit is the bound that applies here. The form limits are raised to
        /// int.MaxValue so they do not take effect first.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(1024 * 1024 * 10)] // 10MB Limit
        [RequestFormLimits(ValueLengthLimit = int.MaxValue, MultipartBodyLengthLimit = int.MaxValue)]
        [RenvodorAuthorize]
        [Route("uploadAsync")]
        public async Task<ImportTbResult> UploadAsync()
        {
            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Import von Textbausteinen");

            // Multipart-Request lesen
            var form = await Request.ReadFormAsync();

            // Datei extrahieren
            var file = form.Files.First();
            // Only the first uploaded file is used, and First throws if the form has none. The
            // name comes from the Content-Disposition header with surrounding quotes trimmed. If
            // the header has no name, a random GUID with the .fztb extension is used.
            string filename = System.Net.Http.Headers.ContentDispositionHeaderValue.Parse(file.ContentDisposition)
                                 .FileName?.Trim('"') ?? Guid.NewGuid().ToString() + ".fztb";

            // Datei verarbeiten
            return _importTextbausteineService.SaveTextbausteinFile(file, filename, HttpContext.GetBenutzer());
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("getExportInfo")]
        public Task<ExportTbResult> GetExportInfo(string kundennummer)
        {
            _logger.LogInformation("GetExportInfo");

            // Here the license is checked for the kundennummer taken from the query string, the
            // same value the export info is built for, not the user's own Kundennummer.
            _licenseRestrictionService.EnsureWritable(kundennummer, "Der Export von Textbausteinen");

            var benutzer = HttpContext.GetBenutzer();

            return _exportTextbausteineService.GetExportInfo(benutzer, kundennummer);
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("exportToInternet")]
        public ExportTbResult ExportToInternet()
        {
            _logger.LogInformation("ExportToInternet");

            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Export von Textbausteinen");

            return _exportTextbausteineService.ExportToInternet(HttpContext.GetBenutzer());
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("exportToLocal")]
        public IActionResult ExportToLocal()
        {
            _logger.LogInformation("exportToLocal");

            _licenseRestrictionService.EnsureWritable(HttpContext.GetBenutzer().Kundennummer, "Der Export von Textbausteinen");

            var stream = this._exportTextbausteineService.CreateExport(HttpContext.GetBenutzer());

            // An empty export is reported as a ClientException with a German message instead of
            // being sent as an empty download.
            if (stream.Length == 0)
                throw new Exceptions.ClientException("Es sind keine Textbausteine vorhanden.");

            // The stream is rewound so the download starts at its first byte; FileStreamResult
            // disposes the stream after sending it.
            stream.Seek(0, SeekOrigin.Begin);
            return new FileStreamResult(stream, "application/fzt") { FileDownloadName = "transfer.fztb" };
        }

    }
}
