/*
 * Reports the server's assembly version and starts a license update check for a client identified
 * by a connection id.
 */
using PriraRen.Server.Hubs;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UpdateController : ControllerBase
    {
        private readonly ILogger<UpdateController> _logger;
        private readonly LicenseUpdateService _licenseUpdateService;
        private readonly IHubContext<UpdateHub> _hubContext;
        private readonly IWebHostEnvironment _env;

        public UpdateController(ILogger<UpdateController> logger,
            LicenseUpdateService licenseUpdateService,
            IHubContext<UpdateHub> hubContext,
            IWebHostEnvironment env)
        {
            _logger = logger;
            _licenseUpdateService = licenseUpdateService;
            _hubContext = hubContext;
            _env = env;
        }

        [HttpGet]
        [Route("getServerVersion")]
        public string GetServerVersion()
        {
            // Returns the version of the assembly that contains this controller, or an empty
            // string if that version is null.
            return this.GetType().Assembly.GetName().Version?.ToString()??string.Empty;
        }

        [HttpGet]
        [Route("checkForLicenseUpdate")]
        public async Task CheckForLicenseUpdate(string connectionId)
        {
            // The connection id is handed to LicenseUpdateService unchanged, and the request
            // completes only once CheckForUpdates has finished.
            await _licenseUpdateService.CheckForUpdates(connectionId);
        }
    }

    /// <summary>
    /// Request payload that carries a connection id; the id is empty until it is set.
    /// </summary>
    public class DownloadArgs
    {
        public string ConnectionId { get; set; } = string.Empty;
    }
}
