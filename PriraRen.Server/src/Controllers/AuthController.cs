/*
 * Handles account flows by delegating to AuthService: sign-in, refresh-token renewal, registration
 * and e-mail change, an e-mail existence check, connection-id registration and password change.
 * Sign-in and refresh both pass the caller IP from ipAddress and store the returned refresh token
 * in a cookie through setTokenCookie. Routes marked RenvodorAuthorize read the signed-in user from
 * HttpContext.Items["User"]. A successful password change also re-requests a recovery signature
 * when recovery is fully registered.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace PriraRen.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
public class AuthController : ControllerBase
{
    private readonly ILogger<AuthController> _logger;
    private readonly AuthService _authService;
    private readonly PasswordRecoveryService _passwordRecoveryService;
    private readonly JwtUtils _jwtUtils;
    private readonly ElectronService _electronService;
    private readonly IWebHostEnvironment _env;
        
    public AuthController(
        ILogger<AuthController> logger,
        AuthService authService,
        PasswordRecoveryService passwordRecoveryService,
        JwtUtils jwtUtils,
        IWebHostEnvironment env)
    {
        _logger = logger;
        _authService = authService;
        _passwordRecoveryService = passwordRecoveryService;
        _jwtUtils = jwtUtils;
        // The Electron state comes from a shared singleton rather than injection; setTokenCookie
        // uses it to choose the Secure flag.
        _electronService = ElectronService.Instance;
        _env = env;
    }

    [HttpPost]
    [Route("signin")]
    public async Task<LoginResponse> Signin(LoginCredentials credentials, bool hasDisclaimerConfirmed, CancellationToken cancellationToken)
    {
        // The disclaimer flag binds from the query string next to the credential body and is
        // handed to the service unchanged.
        var response = await _authService.AuthenticateAsync(credentials, ipAddress(), hasDisclaimerConfirmed, cancellationToken);

        // Bei Wartungsmodus: kein Cookie setzen, Response direkt zurückgeben
        if (response.ResultCode == Dto.LoginResultCode.MaintenanceModeActive)
        {
            return response;
        }

        setTokenCookie(response.RefreshToken);            

        return response;
    }        

    [HttpGet]
    [Route("checkIfEmailExists")]
    public bool CheckIfEmailExists(string email, Guid randomGuid)
    {
        // Checks run in order and each failure throws ClientException with a German message; e.g.
        // "ab@cd" passes the length and @ tests but fails the dot test.
        if (string.IsNullOrWhiteSpace(email))
        {
            throw new ClientException("Es wurde keine E-Mail-Adresse angegeben!");
        }

        if (string.IsNullOrWhiteSpace(randomGuid.ToString()))
        {
            throw new ClientException("Es wurde kein GUID angegeben!");                
        }

        // An absent randomGuid binds to Guid.Empty and is rejected here.
        if (randomGuid == Guid.Empty)
        {
            throw new ClientException("Es wurde kein GUID angegeben!");
        }

        if (email.Length > 100)
        {
            throw new ClientException("Die E-Mail-Adresse ist zu lang!");    
        }
            
        if (email.Length < 5)
        {
            throw new ClientException("Die E-Mail-Adresse ist zu kurz!");                
        }

        if (!email.Contains("@"))
        {
            throw new ClientException("Die E-Mail-Adresse ist ungültig!");                
        }

        if (!email.Contains("."))
        {
            throw new ClientException("Die E-Mail-Adresse ist ungültig!");                
        }    

        if (email.Contains(" "))
        {
            throw new ClientException("Die E-Mail-Adresse ist ungültig!");
        }                

        // The address reaches the service only after every format check passes; randomGuid is used
        // solely in the checks above.
        return _authService.CheckIfEmailExists(email);
    }        

    [HttpGet]
    [Route("registerConnectionId")]
    [Auth.RenvodorAuthorize]
    public void RegisterConnectionId(string connectionId)
    {
        // Without a user in HttpContext.Items the call does nothing.
        if (HttpContext.Items["User"] is Benutzer user)
        {
            _authService.RegisterConnectionId(user, connectionId);
        }
    }        
        
    [HttpPost("refresh-token")]
    public ActionResult<LoginResponse> RefreshToken([FromBody] dynamic data)
    {
        // Both values are read from the flat JSON body; a missing "refreshToken" key gives null and
        // leads to the 410 reply below.
        var refreshToken = ((string)data["refreshToken"]);
        var token = ((string)data["token"]);

        if (refreshToken != null)
        {
            // The body's refresh token, the optional access token and the caller IP go to the
            // service, and the renewed refresh token replaces the cookie.
            var response = _authService.RefreshToken(refreshToken, token, ipAddress());
            setTokenCookie(response.RefreshToken);

            return Ok(response);
        }
        else
        {
            return StatusCode(StatusCodes.Status410Gone, "No refresh token set");
        }
    }        

    // helper methods            
    private string ipAddress()
    {
        // X-Forwarded-For wins over the socket address; its first value is returned as is, so a
        // comma-separated chain is not split.
        if (Request.Headers.ContainsKey("X-Forwarded-For"))
        {                
            return Request.Headers["X-Forwarded-For"].FirstOrDefault() ?? string.Empty;
        }                

        return HttpContext.Connection?.RemoteIpAddress?.MapToIPv4().ToString() ?? string.Empty;
    }

    private void setTokenCookie(string token)
    {
        // HttpOnly keeps page scripts from reading the refresh token, and the cookie expires seven
        // days after it is set.
        var cookieOptions = new CookieOptions
        {                
            HttpOnly = true,
            Expires = DateTime.UtcNow.AddDays(7),
            // Set secure flag only in production with HTTPS
            Secure = !_electronService.IsElectronActive && !Debugger.IsAttached
        };
        Response.Cookies.Append("refreshToken", token, cookieOptions);
    }        

    [HttpGet]
    [Route("availableUsers")]
    public ICollection<Benutzer> GetAvailableUsers()
    {
        return _authService.GetAvailableUsers();
    }

    [HttpPost]
    [Route("register")]
    public Benutzer Register(RegisterCredentials credentials)
    {
        // Username and password arrive as Base64-encoded UTF-8 and are decoded in place; input
        // that isn't valid Base64 makes Convert throw FormatException.
        credentials.Username = Encoding.UTF8.GetString(Convert.FromBase64String(credentials.Username));
        credentials.Password = Encoding.UTF8.GetString(Convert.FromBase64String(credentials.Password));

        return _authService.Register(credentials);
    }

    [HttpPost]
    [Route("changeRegisterEmail")]
    public Benutzer ChangeRegisterEmail(RegisterCredentials credentials)
    {
        // Same Base64 decoding as Register, done before the e-mail change.
        credentials.Username = Encoding.UTF8.GetString(Convert.FromBase64String(credentials.Username));
        credentials.Password = Encoding.UTF8.GetString(Convert.FromBase64String(credentials.Password));

        return _authService.ChangeRegisterEmail(credentials);
    }

    [HttpPut]
    [Auth.RenvodorAuthorize]
    [Route("changePassword")]
    public ChangePasswordResult ChangePassword([FromBody] JObject data)
    {
        // Missing body keys fall back to empty strings, so an absent connectionId reaches the
        // recovery service as empty.
        string newPassword = data["newPassword"]?.ToString() ?? "";
        string oldPassword = data["oldPassword"]?.ToString() ?? "";
        string connectionId = data["connectionId"]?.ToString() ?? "";
        
        var benutzer = HttpContext.Items["User"] as Benutzer;
        var result = new ChangePasswordResult();

        // The old password is checked by hashing it and comparing with the stored hash; a mismatch
        // throws PasswordException before the service is called.
        if (PasswordHelper.ComputePasswordHash(oldPassword) != benutzer?.PasswortHash)
        {
            throw new PasswordException();
        }

        var isSuccess = _authService.ChangePassword(benutzer, newPassword, oldPassword);

        if (isSuccess)
        {
            result.PasswordChanged = true;
            result.Token = _jwtUtils.GenerateJwtToken(benutzer, newPassword);

            var oldHash = PasswordHelper.ComputePasswordHashForRecovery(oldPassword);
            var newHash = PasswordHelper.ComputePasswordHashForRecovery(newPassword);

            // A new signature is requested only when recovery registration is complete, passing
            // new and old recovery hashes, the stored signature, the new password and the
            // connection id; otherwise RecoveryRegistered stays unset.
            if (benutzer.PasswordRecoveryRegistrationState == PasswordRecoveryRegistrationState.RecoveryRequestCompleted)
            {
                result.RecoveryRegistered = true;
                result.RecoveryEmail = benutzer.PasswordRecoveryEmail;
                _passwordRecoveryService.RequestSignatureWithoutActivation(
                    benutzer.PasswordRecoveryEmail,
                    newHash,
                    oldHash,
                    benutzer.PasswordRecoverySignature,
                    newPassword,
                    benutzer.Id,
                    connectionId);
            }
        }
        else
        {
            result.PasswordChanged = false;
        }

        return result;
    }        
}
