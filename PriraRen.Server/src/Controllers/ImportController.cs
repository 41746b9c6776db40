/*
 * Provides the import endpoints under api/Import: uploading a transfer file or fetching one by
 * PIN, checking its password to get a Jahrgang scope, finding a matching Jahrgang, overwriting
 * Zeugnisse from a scope, and resetting an import. Every endpoint except GetMatchingJahrgangId
 * first calls LicenseRestrictionService.EnsureWritable with the customer number(s) involved, and
 * only after that returns does it reach ImportService, the db context or the backup. Requests
 * share no state beyond the injected services. OverrideZeugnisse also writes a phase-by-phase
 * trace to the log.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.Backup;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Dto;
using PriraRen.Server.Mapping;
using PriraRen.Server.Transfer.Import;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route( "api/[controller]" )]
    public class ImportController : ControllerBase
    {
        /// <summary>
        /// These injected services are the only state kept in fields, so each endpoint works from
        /// them and the current HttpContext alone.
        /// </summary>
        private readonly ILogger<ImportController> _logger;
        private readonly ImportService _importService;
        private readonly IApplicationDbContext _context;
        private readonly AutoBackup _autoBackup;
        private readonly LicenseRestrictionService _licenseRestrictionService;

        public ImportController(
            ILogger<ImportController> logger,
            ImportService importService,
            IApplicationDbContext context,
            AutoBackup autoBackup,
            LicenseRestrictionService licenseRestrictionService )
        {
            _logger = logger;
            _importService = importService;
            _context = context;
            _autoBackup = autoBackup;
            _licenseRestrictionService = licenseRestrictionService;
        }

        /// <summary>
        /// Importiert ein File anhand der PIN aus dem Internet. 
        /// </summary>
        [HttpGet]
        [Route( "importFromInternet" )]
        [RenvodorAuthorize]
        public async Task<TransferFile> ImportFromInternet( string pin, string kundennummer )
        {
            _logger.LogInformation( "ImportFromInternet" );
            // Checks the kundennummer given in the query before any download starts; the same
            // value is also forwarded to the service.
            _licenseRestrictionService.EnsureWritable(
                kundennummer,
                "Der Import von Zeugnissen und Faechern" );

            try
            {
                return await _importService.ImportFileFromInternet( pin, HttpContext.GetBenutzer(), kundennummer );
            }

            catch (FileNotFoundException ex)
            {
                throw new ClientException( "Die Datei konnte nicht gefunden werden.", ex );
            }
            catch (HttpRequestException ex)
            {
                throw new ClientException( "Es ist ein Problem beim Herunterladen der Datei aufgetreten.", ex );
            }
            catch (WebException ex)
            {
                throw new ClientException( "Es ist ein Problem beim Herunterladen der Datei aufgetreten.", ex );
            }
        }

        /// <summary>
        /// Überprüft, ob ein eingegebenes Import-Passwort mit dem UserPassword übereinstimmt.
        /// </summary>
        [HttpPost]
        [Route( "importCheckPassword" )]
        [RenvodorAuthorize]
        public async Task<JahrgangScopeDto> ImportCheckPassword( dynamic body )
        {
            _logger.LogInformation( "importCheckPassword" );
            _licenseRestrictionService.EnsureWritable(
                HttpContext.GetBenutzer().Kundennummer,
                "Der Import von Zeugnissen und Faechern" );
            // The dynamic body must hold password and transferId with string values; Guid.Parse
            // throws FormatException if transferId is not a valid GUID.
            var password = (string)body.password.Value;
            var jahrgang = await _importService.ImportCheckPassword( password, Guid.Parse( (string)body.transferId.Value ), HttpContext.GetBenutzer() );
            // The Jahrgang is mapped with its Zeugnisse included, into the same DTO type that
            // overrideZeugnisse accepts.
            return JahrgangMapper.ToScopeIncludeZeugnisse( jahrgang );
        }

        /// <summary>
        /// Gibt die Id des Jahrgangs zurück, der vom Parallelkennung her passt.
        /// </summary>
        [HttpGet]
        [Route( "matchingJahrgangId" )]
        [RenvodorAuthorize]
        public async Task<Guid?> GetMatchingJahrgangId( string guid, int klassenstufe, string klassenbezeichnung )
        {
            // Remove leading Klassenstufe from klassenbezeichnung
            var parallelkennungToMatch = klassenbezeichnung?.StartsWith( klassenstufe.ToString() ) ?? false ? klassenbezeichnung[klassenstufe.ToString().Length..] : klassenbezeichnung ?? string.Empty;

            // Get Jahrgang by GUID
            var jahrgaenge = await _context.Jahrgaenge.Where( j => j.Guid == guid )
                .Include( j => j.Zeugnissaetze )
                .ToListAsync();

            // Because ?? binds tighter than ?:, both strips read as (StartsWith ?? false) ? suffix
            // : (name ?? ""). A Jahrgang without a current Zeugnissatz matches any input, and
            // FirstOrDefault takes the first candidate in the order the query returned.
            var jahrgang = jahrgaenge.Where( j =>
            {
                // Get current Zeugnissatz
                var currentZeugnissatz = j.GetCurrentZeugnissatz();
                if (currentZeugnissatz is null) return true; // If no current Zeugnissatz, return true

                // Example: Klassenstufe 3 with Klassenbezeichnung "3b" gives "b", "b" stays "b",
                // and null becomes an empty string.
                var parallelkennung = currentZeugnissatz.Content.Klassenbezeichnung?.StartsWith( currentZeugnissatz.Klassenstufe.ToString() ) ?? false ?
                    currentZeugnissatz.Content.Klassenbezeichnung[currentZeugnissatz.Klassenstufe.ToString().Length..] :
                    currentZeugnissatz.Content.Klassenbezeichnung ?? string.Empty;

                return parallelkennung == parallelkennungToMatch;
            } ).FirstOrDefault();

            // Null when no Jahrgang has this guid or none of them matches the parallel identifier.
            return jahrgang?.Id;
        }

        /// <summary>
        /// Führt einen Überschreiben-Import durch.
        /// </summary>
        /// <param name="jahrgangId">Id des zu überschreibenden Jahrgangs.<br />Für den decodierten JSON-String in VS-Code können Links-Klicks auf Guids gesetzt werden.</param>
        /// <param name="scope"> JSON-String im JahrgangScopeDto-Format</param>
        [HttpPost]
        [Route( "overrideZeugnisse" )]
        [RenvodorAuthorize]
        public async Task OverrideZeugnisse( Guid jahrgangId, Guid? jahrgangToReplaceId, JahrgangScopeDto scope )
        {
            // Counts and trace id are captured once, so every trace line, including the failure
            // line, carries the same request context.
            var stopwatch = Stopwatch.StartNew();
            var traceId = HttpContext.TraceIdentifier;
            var scopeJahrgaenge = scope.Jahrgaenge.Count;
            var scopeZeugnissaetze = scope.Zeugnissaetze.Count;
            var scopeSchuelers = scope.Schuelers.Count;
            var scopeZeugnisse = scope.Zeugnisse.Count;
            // Number of distinct customer numbers in the scope; two Jahrgaenge of the same
            // customer give 1.
            var kundennummerCount = scope.Jahrgaenge
                .Select( jahrgang => jahrgang.Kundennummer )
                .Distinct()
                .Count();
            // Always holds the last step that completed, so the catch block can report where the
            // exception occurred.
            var phase = "start";

            void TracePhase( string currentPhase )
            {
                _logger.LogInformation(
                    "EndpointTrace endpoint={Endpoint} phase={Phase} elapsedMs={ElapsedMs} traceId={TraceId} jahrgangId={JahrgangId} jahrgangToReplaceId={JahrgangToReplaceId} scopeJahrgaenge={ScopeJahrgaenge} scopeZeugnissaetze={ScopeZeugnissaetze} scopeSchuelers={ScopeSchuelers} scopeZeugnisse={ScopeZeugnisse} kundennummerCount={KundennummerCount}",
                    "Import.OverrideZeugnisse",
                    currentPhase,
                    stopwatch.ElapsedMilliseconds,
                    traceId,
                    jahrgangId,
                    jahrgangToReplaceId,
                    scopeJahrgaenge,
                    scopeZeugnissaetze,
                    scopeSchuelers,
                    scopeZeugnisse,
                    kundennummerCount );
            }

            // Logs the same fields as TracePhase plus the exception and its type name, still at
            // Information level.
            void TracePhaseFailure( string currentPhase, Exception exception )
            {
                _logger.LogInformation(
                    exception,
                    "EndpointTrace endpoint={Endpoint} phase={Phase} elapsedMs={ElapsedMs} traceId={TraceId} jahrgangId={JahrgangId} jahrgangToReplaceId={JahrgangToReplaceId} scopeJahrgaenge={ScopeJahrgaenge} scopeZeugnissaetze={ScopeZeugnissaetze} scopeSchuelers={ScopeSchuelers} scopeZeugnisse={ScopeZeugnisse} kundennummerCount={KundennummerCount} exceptionType={ExceptionType}",
                    "Import.OverrideZeugnisse",
                    currentPhase,
                    stopwatch.ElapsedMilliseconds,
                    traceId,
                    jahrgangId,
                    jahrgangToReplaceId,
                    scopeJahrgaenge,
                    scopeZeugnissaetze,
                    scopeSchuelers,
                    scopeZeugnisse,
                    kundennummerCount,
                    exception.GetType().Name );
            }

            TracePhase( phase );
            try
            {
                // Every Kundennummer in the scope is checked before the backup runs or any entity
                // is touched.
                _licenseRestrictionService.EnsureWritable(
                    scope.Jahrgaenge.Select( jahrgang => jahrgang.Kundennummer ),
                    "Der Import von Zeugnissen und Faechern" );
                phase = "after_ensure_writable";
                TracePhase( phase );

                // Überschrieben-Import soll auf jeden Fall ein Backup auslösen (keine Throttle)
                await _autoBackup.CreateAndWaitAsync(
                    HttpContext.GetBenutzer(),
                    HttpContext.RequestAborted );
                // Reached only once the backup has finished; RequestAborted lets a client
                // disconnect cancel the wait, which is then logged as
                // failed_after_ensure_writable.
                phase = "after_auto_backup";
                TracePhase( phase );

                // Entitäten aus Scope initialiseren im Context
                var context = JahrgangMapper.InitFromScope( _context, scope );
                // From here on the context returned by InitFromScope is used, holding the scope's
                // entities.
                phase = "after_init_from_scope";
                TracePhase( phase );

                // Zu überschreibendem Jahrgang aus local-Array holen
                var jahrgang = context.Jahrgaenge.Local.First( j => j.Id == jahrgangId );
                // Taken from Local, the tracked entities, so no database query runs; First throws
                // InvalidOperationException if jahrgangId is not in the scope, logged as
                // failed_after_init_from_scope.
                phase = "after_select_local_jahrgang";
                TracePhase( phase );

                // Zeugnisse überschreiben. Änderungen werden hierbei im Context gespeichert
                _importService.OverrideZeugnisse( jahrgang, HttpContext.GetBenutzer(), jahrgangToReplaceId );
                // The optional jahrgangToReplaceId is passed on unchanged.
                phase = "after_override_service";
                TracePhase( phase );
                // Logged right after the previous phase, so the two final lines differ only in
                // phase and elapsed time.
                phase = "completed";
                TracePhase( phase );
            }
            catch (Exception ex)
            {
                phase = $"failed_{phase}";
                TracePhaseFailure( phase, ex );
                // A bare throw keeps the original exception and stack trace for handlers further
                // up.
                throw;
            }
        }

        /// <summary>
        /// Lädt eine Transferdatei hoch; ohne Dateinamen wird ein neuer .fzt-Name vergeben
        /// </summary>
        [HttpPost]
        [Route( "upload" )]
        [RenvodorAuthorize]
        [RequestSizeLimit( 10485760 )]
        [RequestFormLimits( ValueLengthLimit = int.MaxValue, MultipartBodyLengthLimit = int.MaxValue )]
        public async Task<TransferFile> Upload()
        {
            // The license check runs before the form is even read.
            _licenseRestrictionService.EnsureWritable(
                HttpContext.GetBenutzer().Kundennummer,
                "Der Import von Zeugnissen und Faechern" );
            // Only the first file is used; First throws InvalidOperationException if the form has
            // no file.
            var form = await Request.ReadFormAsync();
            var transferDatei = form.Files.First();
            // The client's file name is stripped of quotes and reduced to its last segment; if
            // nothing usable remains, a name like <new guid>.fzt is used.
            var fileName = GetFileNameOnly( ContentDispositionHeaderValue.Parse( transferDatei.ContentDisposition ).FileName?.Trim( '"' ) ) ?? Guid.NewGuid().ToString() + ".fzt";
            
            return _importService.SaveTransferFile(transferDatei, fileName, HttpContext.GetBenutzer());
        }

        /// <summary>
        /// Returns only the last path segment of a client-supplied name, or null when none is
        /// usable.
        /// </summary>
        private static string? GetFileNameOnly( string? fileName )
        {
            if (fileName is null) return null;
            // Backslashes are turned into slashes so Windows paths are split on any OS:
            // "C:\temp\a.fzt" becomes "a.fzt".
            var name = Path.GetFileName( fileName.Replace( '\\', '/' ) );
            // Empty, whitespace, "." and ".." give null, as does a name ending in a slash such as
            // "dir/".
            return string.IsNullOrWhiteSpace( name ) || name == "." || name == ".." ? null : name;
        }

        /// <summary>
        /// Setzt den Import einer Transferdatei zurück
        /// </summary>
        /// <param name="transferId">guid of file currently imported</param>
        [HttpGet]
        [Route( "resetImport" )]
        [RenvodorAuthorize]
        public void ResetImport( Guid transferId )
        {
            // Uses the signed-in user's Kundennummer for the check.
            _licenseRestrictionService.EnsureWritable(
                HttpContext.GetBenutzer().Kundennummer,
                "Der Import von Zeugnissen und Faechern" );
            // Only the transferId is passed; the service decides what resetting means.
            _importService.ResetImport( transferId );
        }
    }
}
