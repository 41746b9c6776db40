/*
 * Serves the maintenance-mode HTTP API under api/Maintenance and leaves state and rules to
 * MaintenanceModeService. Anyone may read the status. The schedule and disable actions run a fixed
 * chain of guards. First, minimal mode returns 409. Next, a host where maintenance is off returns
 * 409. Last, a missing or non-admin user from HttpContext.Items["User"] returns 403. Only then is
 * the service called with the username as actor. Emergency-disable skips the host and user checks
 * and relies on a secret from the X-Maintenance-Secret header.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class MaintenanceController : ControllerBase
    {
        private readonly MaintenanceModeService _maintenanceModeService;
        private readonly ILogger<MaintenanceController> _logger;

        public MaintenanceController(
            MaintenanceModeService maintenanceModeService,
            ILogger<MaintenanceController> logger)
        {
            _maintenanceModeService = maintenanceModeService;
            _logger = logger;
        }

        /// <summary>
        /// No authorization attribute and no mode guards here, so the status can always be queried.
        /// </summary>
        [HttpGet("status")]
        public async Task<ActionResult<MaintenanceModeStatusDto>> GetStatus(CancellationToken cancellationToken)
        {
            MaintenanceModeStatusDto status = await _maintenanceModeService.GetStatusAsync(cancellationToken);
            return Ok(status);
        }

        [HttpGet("isAdmin")]
        [RenvodorAuthorize]
        public async Task<ActionResult<bool>> IsAdmin()
        {
            // Both guards answer false instead of 409, so clients can ask this without error
            // handling.
            if (_maintenanceModeService.IsMaintenanceMinimalModeEnabled())
            {
                return Ok(false);
            }

            if (!_maintenanceModeService.IsEnabledForCurrentHost())
            {
                return Ok(false);
            }

            // The user may be null here; unlike Schedule and Disable, the null case is left to
            // IsMaintenanceAdminAsync.
            var benutzer = HttpContext.Items["User"] as Benutzer;
            bool isAdmin = await _maintenanceModeService.IsMaintenanceAdminAsync(benutzer);
            return Ok(isAdmin);
        }

        [HttpPost("schedule")]
        [RenvodorAuthorize]
        public async Task<ActionResult<MaintenanceModeStatusDto>> Schedule(
            [FromBody] ScheduleMaintenanceModeRequest request,
            CancellationToken cancellationToken)
        {
            // Minimal mode is checked before the host, so its message wins when both apply.
            if (_maintenanceModeService.IsMaintenanceMinimalModeEnabled())
            {
                return CreateMinimalModeConflict();
            }

            if (!_maintenanceModeService.IsEnabledForCurrentHost())
            {
                return Conflict(new
                {
                    message = "Der Wartungsmodus ist in der Electron-Desktop-App nicht verfügbar."
                });
            }

            var benutzer = HttpContext.Items["User"] as Benutzer;
            // The null check short-circuits before Benutzername is read, so a request without a
            // user yields 403 and not an exception.
            if (benutzer is null || !_maintenanceModeService.IsMaintenanceAdmin(benutzer.Benutzername))
            {
                return Forbid();
            }

            // The caller's username is passed as the actor for the scheduled maintenance.
            MaintenanceModeStatusDto status = await _maintenanceModeService.ScheduleAsync(
                request.CountdownSeconds,
                request.Message,
                benutzer.Benutzername,
                cancellationToken);

            return Ok(status);
        }

        [HttpPost("disable")]
        [RenvodorAuthorize]
        public async Task<ActionResult<MaintenanceModeStatusDto>> Disable(CancellationToken cancellationToken)
        {
            if (_maintenanceModeService.IsMaintenanceMinimalModeEnabled())
            {
                return CreateMinimalModeConflict();
            }

            if (!_maintenanceModeService.IsEnabledForCurrentHost())
            {
                return Conflict(new
                {
                    message = "Der Wartungsmodus ist in der Electron-Desktop-App nicht verfügbar."
                });
            }

            var benutzer = HttpContext.Items["User"] as Benutzer;
            if (benutzer is null || !_maintenanceModeService.IsMaintenanceAdmin(benutzer.Benutzername))
            {
                return Forbid();
            }

            MaintenanceModeStatusDto status = await _maintenanceModeService.DisableAsync(benutzer.Benutzername, cancellationToken);
            return Ok(status);
        }

        [HttpPost("emergency-disable")]
        public async Task<ActionResult<MaintenanceModeStatusDto>> EmergencyDisable(
            [FromHeader(Name = "X-Maintenance-Secret")] string? secret,
            CancellationToken cancellationToken)
        {
            if (_maintenanceModeService.IsMaintenanceMinimalModeEnabled())
            {
                return CreateMinimalModeConflict();
            }

            // The secret is null when the header is absent; whether that counts as valid is
            // decided by the service.
            bool isValid = await _maintenanceModeService.IsEmergencyDisableSecretValidAsync(secret);
            if (!isValid)
            {
                _logger.LogWarning("Invalid emergency maintenance disable request received.");
                return Unauthorized();
            }

            // Null actor, since this route has no authenticated user; the host guard is not
            // applied.
            MaintenanceModeStatusDto status = await _maintenanceModeService.DisableAsync(null, cancellationToken);
            return Ok(status);
        }

        /// <summary>
        /// Shared 409 body for all mutating endpoints when minimal mode is on, with the message
        /// text taken from the service.
        /// </summary>
        private ConflictObjectResult CreateMinimalModeConflict()
        {
            return Conflict(new
            {
                message = MaintenanceModeService.GetMinimalModeUnavailableMessage()
            });
        }
    }
}
