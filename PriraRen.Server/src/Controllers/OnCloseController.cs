/*
 * Provides a single endpoint, POST api/OnClose/logout. It requires RenvodorAuthorize, logs the
 * request, and passes the current user to AuthService.Logout.
 */
using System.Text.Json;
using PriraRen.Data;
using PriraRen.Server.Auth;
using PriraRen.Server.Backup;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class OnCloseController : ControllerBase
    {
        private readonly ILogger<OnCloseController> _logger;
        private readonly SchuelerService _schuelerService;
        private readonly AutoBackup _autoBackup;
        private readonly AuthService _authService;
        private readonly IConfiguration _config;
        private readonly JahrgangService _jahrgangService;
        private readonly IApplicationDbContext _context;
        private readonly ElectronService _electronService;

        public OnCloseController(
            ILogger<OnCloseController> logger, 
            SchuelerService schuelerService, 
            AutoBackup autoBackup,
            AuthService authService,
            IConfiguration config,
            JahrgangService jahrgangService,
            IApplicationDbContext context)
        {
            _logger = logger;
            _schuelerService = schuelerService;
            _autoBackup = autoBackup;
            _authService = authService;
            _config = config;
            _jahrgangService = jahrgangService;
            _context = context;
            // ElectronService is taken from its static Instance rather than injected, so this
            // controller shares whatever object that property returns.
            _electronService = PriraRen.Server.Service.ElectronService.Instance;
        }

        [HttpPost()]
        [Route("logout")]
        [RenvodorAuthorize()]
        public void Logout()
        {
            _logger.LogInformation("Logout");
            Benutzer user = HttpContext.GetBenutzer();
            _authService.Logout(user);
        }
    }
}
