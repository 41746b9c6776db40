/*
 * Lists and restores automatic backups through AutoBackup, builds or restores a per-user zip
 * through UserBackup, and reports environment facts. Authorized routes take the current user from
 * HttpContext.GetBenutzer and pass it on. Restore passwords arrive Base64-encoded in a header and
 * are decoded to UTF-8 here. Automatic backups are skipped entirely under Electron.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.Backup;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
public class BackupController : ControllerBase
{
    private readonly ILogger<BackupController> _logger;
    private readonly AutoBackup _autoBackup;
    private readonly UserBackup _userBackup;
    private readonly AuthService _authService;
    private readonly IApplicationDbContext _context;
    private readonly ElectronService _electronService;

    public BackupController(
        ILogger<BackupController> logger,
        AutoBackup autoBackup,
        UserBackup userBackup,
        AuthService authService,
        IApplicationDbContext context)
    {
        _logger = logger;
        _autoBackup = autoBackup;
        _userBackup = userBackup;
        _authService = authService;
        _context = context;
        _electronService = ElectronService.Instance;
    }

    /// <summary>
    /// This route and checkIfElectron carry no RenvodorAuthorize attribute, unlike the routes
    /// below.
    /// </summary>
    [HttpGet]
    [Route("checkWriteAccess")]
    public bool CheckWriteAccess()
    {
        return _autoBackup.CheckWriteAccess();
    }

    [HttpGet]
    [Route("checkIfElectron")]
    public bool CheckIfElectron()
    {
        return _electronService.IsElectronActive;
    }
        
    [HttpGet]
    [Route("getAll")]
    [Auth.RenvodorAuthorize]
    public async Task<IEnumerable<BackupDto>> GetAll()
    {
        var user = HttpContext.GetBenutzer();
        return await _autoBackup.GetList(user);
    }

    [HttpGet]
    [Route("createUserBackup")]
    [Auth.RenvodorAuthorize]        
    public IActionResult CreateUserBackup()
    {
        _logger.LogInformation("createUserBackup");

        var memoryStream = _userBackup.CreateBackup(HttpContext.GetBenutzer());

        // The stream is rewound because FileStreamResult copies from the current position; if left
        // at the end, the download would be empty.
        memoryStream.Seek(0, SeekOrigin.Begin);

        return new FileStreamResult(memoryStream, "application/zip")
        {
            FileDownloadName = "PriraRenBackup" + HttpContext.GetBenutzer().Benutzername + DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss") + ".zip"
        };
    }        
         
    [HttpGet]
    [Auth.RenvodorAuthorize]
    [Route("restore")]
    public async Task RestoreBackup(string filename, bool throwsCryptographicException, [FromHeader] string password)
    {
        // throwsCryptographicException is forwarded unchanged; a header that isn't valid Base64
        // throws FormatException before the restore starts.
        await _autoBackup.Restore(filename, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(password)), throwsCryptographicException, HttpContext.GetBenutzer());
    }        
         
    [HttpPost]
    [RequestSizeLimit(100 * 1024 * 1024)] // 100 MB
    [Route("combinedRestore")]
    [Auth.RenvodorAuthorize]
    public async Task CombinedRestore([FromHeader] string password)
    {
        _logger.LogInformation("combinedRestore");

        // The body is read as a multipart form within the 100 MB limit; only the first file is
        // used, and First throws InvalidOperationException when none was uploaded.
        var form = await Request.ReadFormAsync();
        var file = form.Files.First();
        await _userBackup.Restore(file, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(password)), HttpContext.GetBenutzer());
    }

    [HttpGet]
    [Route("createAutoBackup")]
    [Auth.RenvodorAuthorize]        
    public async Task CreateAutoBackup()
    {
        // beim Electron-Client (Desktop-) Ist davon auszugehen, dass nur ein Client die Anwendung nutzt.
        // Deswegen, aufgrund von extra Logs, Laufzeitersparnis und weniger Datenmenge, wird hier kein Backup erstellt.
            
        if (ElectronService.Instance.IsElectronActive)
        {
            return;
        }
            
        _logger.LogInformation("createAutoBackup");

        // RequestAborted lets the backup be cancelled when the client disconnects, while the
        // request waits for it to complete.
        await _autoBackup.CreateAndWaitAsync(HttpContext.GetBenutzer(), HttpContext.RequestAborted);
    }
}
