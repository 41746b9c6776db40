/*
 * Serves the HTTP API for Jahrgang records and their Zeugnissaetze for the signed-in Benutzer.
 * Reads go through JahrgangService and the database context, and ArchiveService keeps archived
 * Jahrgaenge from being opened or listed as active. Writes first map the incoming JahrgangScopeDto
 * into the shared context with JahrgangMapper.InitFromScope and then either save it or hand a
 * tracked Zeugnissatz to JahrgangService. Opening, creating, updating or deleting a Jahrgang
 * records the last opened one through BenutzerService, and clears it when the Jahrgang is gone or
 * archived.
 */
using PriraRen.Data.ContentModel;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Koennensprofil;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Mapping;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Security.Cryptography;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class JahrgangController : ControllerBase
    {
        private readonly ILogger<JahrgangController> _logger;
        private readonly JahrgangService _jahrgangService;
        private readonly BenutzerService _benutzerService;
        /// <summary>
        /// Shared context that JahrgangMapper.InitFromScope fills from request scopes. Update,
        /// CreateJahrgang, IsJahrgangVorhanden and JahrgangWeiterfuehren each rely on it already
        /// holding the mapped entities.
        /// </summary>
        private readonly IApplicationDbContext _context;
        private readonly KoennensprofilService _koennensprofilService;
        private readonly LicenseRestrictionService _licenseRestrictionService;
        private readonly ArchiveService _archiveService;

        public JahrgangController(ILogger<JahrgangController> logger, JahrgangService jahrgangService, BenutzerService benutzerService, IApplicationDbContext context, KoennensprofilService koennensprofilService, LicenseRestrictionService licenseRestrictionService, ArchiveService archiveService)
        {
            _logger = logger;
            _jahrgangService = jahrgangService;
            _benutzerService = benutzerService;
            _context = context;
            _koennensprofilService = koennensprofilService;
            _licenseRestrictionService = licenseRestrictionService;
            _archiveService = archiveService;
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("getCount")]
        public int GetCount()
        {
            // Counts every row in Jahrgaenge with no filter by user.
            return _context.Jahrgaenge.Count();
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("throwsCryptographicException")]
        public async Task<bool> ThrowsCryptographicException()
        {
            try
            {
                // Loads every Jahrgang with its Schueler, Zeugnissaetze and their Zeugnisse only
                // to see whether materializing them raises a CryptographicException. The loaded
                // data is discarded.
                await _context.Jahrgaenge.Include(j => j.Schuelers).Include(j => j.Zeugnissaetze).ThenInclude(z => z.Zeugnisse).ToListAsync();
                return false;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // Only CryptographicException maps to true; any other exception propagates to the
                // caller.
                return true;
            }
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("getJahrgang")]
        public ActionResult<JahrgangScopeDto> Get(Guid? idJahrgang)
        {
            // The as-cast yields null when Items holds no Benutzer, and then the method returns an
            // empty scope.
            var user = HttpContext.Items["User"] as Benutzer;
            if (idJahrgang == null)
            {
                // With no id given, the user's ActiveJahrgangId is used. If that is also null, the
                // empty scope is returned.
                idJahrgang = user?.ActiveJahrgangId;
            }

            if (idJahrgang is not null && user is not null)
            {
                var jahrgang = _jahrgangService.GetJahrgang(idJahrgang.Value, user);
                if (jahrgang is not null)
                {
                    if (_archiveService.IsEffectivelyArchived(jahrgang))
                    {
                        // The remembered Jahrgang is cleared before throwing, so the archived one
                        // is not stored as last opened.
                        _benutzerService.SaveLastOpenedJahrgang(null);
                        throw new ClientException(
                            "Dieser Jahrgang ist archiviert und kann derzeit nicht geöffnet werden. Bitte fordern Sie zuerst eine Archiv-Freigabe an oder wählen Sie einen anderen Jahrgang.",
                            "Archivierter Jahrgang");
                    }

                    _benutzerService.SaveLastOpenedJahrgang(jahrgang);
                    return Ok(jahrgang.ToScopeIncludeZeugnisse());
                }
            }

            // Reached when there is no id, no user, or JahrgangService finds no Jahrgang for this
            // id and user.
            return Ok(new JahrgangScopeDto());
        }

        [HttpPut]
        [RenvodorAuthorize]
        [Route("update")]
        public void Update(JahrgangScopeDto scope)
        {
            var totalStopwatch = Stopwatch.StartNew();
            var traceId = HttpContext.TraceIdentifier;
            var scopeJahrgaenge = scope.Jahrgaenge.Count;
            var scopeZeugnissaetze = scope.Zeugnissaetze.Count;
            var scopeSchuelers = scope.Schuelers.Count;
            var scopeZeugnisse = scope.Zeugnisse.Count;
            // Counts distinct customer numbers across the scope. Two Jahrgaenge with the same
            // Kundennummer count as 1. The value is used for logging only.
            var kundennummerCount = scope.Jahrgaenge.Select(jahrgang => jahrgang.Kundennummer).Distinct().Count();
            // Holds the name of the last step that finished. The catch blocks prefix it with
            // "failed_", so the log shows where the failure happened.
            var phase = "start";

            void LogPhase(string currentPhase)
            {
                // The jahrgangId and jahrgangToReplaceId placeholders are always logged as null
                // here.
                _logger.LogInformation(
                    "EndpointTrace endpoint={Endpoint} phase={Phase} elapsedMs={ElapsedMs} traceId={TraceId} jahrgangId={JahrgangId} jahrgangToReplaceId={JahrgangToReplaceId} scopeJahrgaenge={ScopeJahrgaenge} scopeZeugnissaetze={ScopeZeugnissaetze} scopeSchuelers={ScopeSchuelers} scopeZeugnisse={ScopeZeugnisse} kundennummerCount={KundennummerCount}",
                    "Jahrgang.Update",
                    currentPhase,
                    totalStopwatch.ElapsedMilliseconds,
                    traceId,
                    null,
                    null,
                    scopeJahrgaenge,
                    scopeZeugnissaetze,
                    scopeSchuelers,
                    scopeZeugnisse,
                    kundennummerCount);
            }

            void LogFailure(Exception ex)
            {
                _logger.LogInformation(
                    ex,
                    "EndpointTrace endpoint={Endpoint} phase={Phase} elapsedMs={ElapsedMs} traceId={TraceId} jahrgangId={JahrgangId} jahrgangToReplaceId={JahrgangToReplaceId} scopeJahrgaenge={ScopeJahrgaenge} scopeZeugnissaetze={ScopeZeugnissaetze} scopeSchuelers={ScopeSchuelers} scopeZeugnisse={ScopeZeugnisse} kundennummerCount={KundennummerCount} exceptionType={ExceptionType}",
                    "Jahrgang.Update",
                    phase,
                    totalStopwatch.ElapsedMilliseconds,
                    traceId,
                    null,
                    null,
                    scopeJahrgaenge,
                    scopeZeugnissaetze,
                    scopeSchuelers,
                    scopeZeugnisse,
                    kundennummerCount,
                    ex.GetType().Name);
            }

            LogPhase(phase);

            try
            {
                // Runs before any mapping, so nothing is saved for a scope containing a
                // Kundennummer that is not writable.
                _licenseRestrictionService.EnsureWritable(
                    scope.Jahrgaenge.Select(jahrgang => jahrgang.Kundennummer),
                    "Das Bearbeiten bestehender Zeugnisse");
                phase = "after_ensure_writable";
                LogPhase(phase);

                var context = JahrgangMapper.InitFromScope(_context, scope);
                phase = "after_init_from_scope";
                LogPhase(phase);

                // If SaveChanges throws, phase is still "after_init_from_scope", so the failure is
                // logged as "failed_after_init_from_scope".
                context.SaveChanges();
                phase = "after_save_changes";
                LogPhase(phase);
            }
            catch (DbUpdateException ex)
            {
                phase = "failed_" + phase;
                LogFailure(ex);

                // The foreign-key case is found by a case-insensitive text search of the whole
                // exception string, including inner exceptions.
                if (ex.ToString().ToLower().Contains("foreign key constraint"))
                {
                    // Logs only each failing entry's entity type name and state, not its values.
                    // Entries may be null, in which case null is serialized.
                    var entityInfos = ex.Entries?
                        .Select(e => new
                        {
                            Entity = e.Entity?.GetType().Name,
                            State = e.State.ToString(),
                        })
                        .ToList();

                    try
                    {
                        _logger.LogError(ex, "Foreign key constraint violation: {EntityInfo}", JsonConvert.SerializeObject(entityInfos!));
                    }
                    catch { }
                }

                // The bare throw rethrows the DbUpdateException with its original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                phase = "failed_" + phase;
                LogFailure(ex);
                throw;
            }

            // The last opened Jahrgang is stored only when the scope holds exactly one Jahrgang
            // and the save succeeded. With zero or several, nothing is stored.
            if (scope.Jahrgaenge.Count() == 1)
            {
                var jahrgang = scope.Jahrgaenge.First();
                _benutzerService.SaveLastOpenedJahrgang(jahrgang);
                phase = "after_save_last_opened_jahrgang";
                LogPhase(phase);
            }

            phase = "completed";
            LogPhase(phase);
        }

        [HttpGet]
        [RenvodorAuthorize]
        [Route("getAll")]
        public JahrgangListDto GetAll()
        {
            var jahrgaenge = _jahrgangService.GetAlleJahrgaenge(HttpContext.GetBenutzer()).ToList();
            var activeJahrgaenge = new List<JahrgangContainer>();
            var archivedJahrgaenge = new List<JahrgangArchiveInfoDto>();

            foreach (var jahrgang in jahrgaenge)
            {
                // Archived Jahrgaenge are left out of ActiveScope and are returned only as summary
                // DTOs.
                if (_archiveService.IsEffectivelyArchived(jahrgang))
                {
                    var zeugnissatz = jahrgang.GetCurrentZeugnissatz();
                    archivedJahrgaenge.Add(new JahrgangArchiveInfoDto(
                        jahrgang.Id,
                        true,
                        _archiveService.GetArchiveReason(jahrgang) ?? "unknown",
                        jahrgang.TemporaryUnlockUntil,
                        zeugnissatz != null ? $"{zeugnissatz.Schuljahr}/{zeugnissatz.Schuljahr + 1}" : null,
                        zeugnissatz?.Content?.Klassenbezeichnung,
                        jahrgang.Content?.Rufname,
                        jahrgang.Kundennummer,
                        jahrgang.Bundesland,
                        zeugnissatz?.Content?.Klassenleitung ?? jahrgang.Content?.Klassenleitung,
                        jahrgang.LastUpdate));
                    continue;
                }

                activeJahrgaenge.Add(jahrgang);
            }

            return new JahrgangListDto
            {
                ActiveScope = activeJahrgaenge.ToScopeIncludeZeugnisse(),
                ArchivedJahrgaenge = archivedJahrgaenge,
            };
        }

        [HttpPost]
        [RenvodorAuthorize]
        [Route("createJahrgang")]
        public async Task<Guid> CreateJahrgang(Guid zeugnissatzId, JahrgangScopeDto scope)
        {
            //Zeugnissatz finden
            var zeugnissatz = JahrgangMapper.InitFromScope(_context, scope)
               .Zeugnissaetze.Local.First(zs => zs.Id == zeugnissatzId);
            //Jahrgang mit diesem Zeugnissatz initialisieren

            var jahrgang = await _jahrgangService.CreateJahrgang(HttpContext.GetBenutzer(), zeugnissatz);
            // The new Jahrgang becomes the user's last opened one.
            _benutzerService.SaveLastOpenedJahrgang(jahrgang);

            return jahrgang.Id;
        }

        [HttpPost]
        [RenvodorAuthorize]
        [Route("isJahrgangVorhanden")]
        public Guid? IsJahrgangVorhanden(Guid zeugnissatzId, JahrgangScopeDto scope)
        {
            //Zeugnissatz finden
            var zeugnissatz = JahrgangMapper.InitFromScope(_context, scope)
               .Zeugnissaetze.Local.First(zs => zs.Id == zeugnissatzId);

            // Returns the id that JahrgangService reports for a matching Jahrgang, or null.
            return _jahrgangService.IsJahrgangVorhanden(zeugnissatz,
                HttpContext.GetBenutzer());
        }

        [HttpPost]
        [RenvodorAuthorize]
        [Route("jahrgangWeiterfuehren")]
        public async Task<JahrgangScopeDto> JahrgangWeiterfuehren(Guid zeugnissatzId, JahrgangScopeDto scope, bool loescheZeugnisinhalt = false)
        {
            //Zeugnissatz finden
            var zeugnissatz = JahrgangMapper.InitFromScope(_context, scope)
                .Zeugnissaetze.Local.First(zs => zs.Id == zeugnissatzId);

            await _jahrgangService.JahrgangWeiterfuehren(zeugnissatz,
                HttpContext.GetBenutzer(), loescheZeugnisinhalt);

            // Returns the same tracked Zeugnissatz after JahrgangService has changed it, mapped
            // back into a scope DTO.
            return zeugnissatz.ToScopeIncludeZeugnisse();
        }

        [Route("checkForRasterUpdate")]
        [RenvodorAuthorize]
        [HttpGet]
        public async Task<bool> CheckForRasterUpdate(Guid zeugnissatzId, string bundesland, string? kundennummer)
        {
            return await _jahrgangService.CheckForRasterUpdate(zeugnissatzId, HttpContext.GetBenutzer(), bundesland, kundennummer);
        }

        [HttpPost]
        [RenvodorAuthorize]
        [Route("updateZeugnissatzRaster")]
        public async Task UpdateZeugnissatzRaster(Guid zeugnissatzId, string bundesland, string? kundennummer)
        {
            await _jahrgangService.UpdateZeugnissatzRaster(zeugnissatzId, HttpContext.GetBenutzer(), bundesland, kundennummer);
        }

        [HttpDelete]
        [RenvodorAuthorize]
        [Route("deleteZeugnissatz")]
        public void DeleteZeugnissatz(Guid id)
        {
            _jahrgangService.DeleteZeugnissatz(id);
        }

        [HttpDelete]
        [RenvodorAuthorize]
        [Route("deleteJahrgang")]
        public async Task JahrgangLoeschen(Guid idJahrgang)
        {

            await _jahrgangService.JahrgangLoeschenAsync(idJahrgang, HttpContext.GetBenutzer());
            // Clears the last opened Jahrgang after deletion, whichever Jahrgang it was.
            _benutzerService.SaveLastOpenedJahrgang(null);
        }
    }
}
