/*
 * Handles the account lifecycle against the application database: login, token refresh and
 * revocation, logout, registration, email change and password change. AuthenticateAsync is the
 * central path. It finds the user by password hash and case-insensitive username, returns a
 * specific LoginResultCode for each blocking condition, then calls Signin. Signin may migrate a
 * legacy per-user .realm file through an HTTP converter into the relational store before a JWT and
 * refresh token are issued. Each user holds at most one refresh token, so a new login replaces the
 * old session and can notify the previous client over SignalR via the stored ConnectionId. Several
 * methods store the current user in HttpContext.Items under "User".
 */
using PriraRen.Server.Auth;
using PriraRen.Server.Backup;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Mapping;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using PriraRen.Server.Config;
using Newtonsoft.Json.Serialization;

namespace PriraRen.Server.Service;
/// <summary>
/// Besides the injected services it uses the singletons ElectronService.Instance and
/// HttpService.Instance; desktop mode turns on the web-account check at login and the backup on
/// logout.
/// </summary>
public class AuthService
{
  private readonly IConfiguration _config;
  private readonly IApplicationDbContext _context;
  private readonly IWebHostEnvironment _env;
  private readonly LizenzService _licenseService;
  private readonly ILogger<AuthService> _logger;
  private readonly AutoBackup _autoBackup;
  private readonly IHttpContextAccessor _httpContextAccessor;
  private readonly PasswordRecoveryService _passwordRecoveryService;
  private readonly JwtUtils _jwtUtils;
  private readonly IHubContext<Hubs.NotificationsHub> _hubContext;
  private readonly MaintenanceModeService _maintenanceModeService;

  public AuthService( 
    IConfiguration config,
    IApplicationDbContext context,
    IWebHostEnvironment env,
    LizenzService licenseService,
    ILogger<AuthService> logger,
    AutoBackup autoBackup,
    IHttpContextAccessor httpContextAccessor,
    PasswordRecoveryService passwordRecoveryService,
    JwtUtils jwtUtils,
    IHubContext<Hubs.NotificationsHub> hubContext,
    MaintenanceModeService maintenanceModeService
    )
  {
    _config = config;
    _context = context;
    _env = env;
    _licenseService = licenseService;
    _logger = logger;
    _autoBackup = autoBackup;
    _httpContextAccessor = httpContextAccessor;
    _passwordRecoveryService = passwordRecoveryService;
    _jwtUtils = jwtUtils;
    _hubContext = hubContext;
    _maintenanceModeService = maintenanceModeService;
  }

  /// <summary>
  /// The order of checks matters: pending email first, then wrong password, maintenance,
  /// disclaimer, pending change, activation and existing session. Only when all pass is the user
  /// signed in and its single refresh token replaced. hasDisclaimerConfirmed lets the client
  /// confirm the disclaimer in this same request, and success persists HasConfirmedDisclaimer =
  /// true.
  /// </summary>
  public async Task<LoginResponse> AuthenticateAsync(LoginCredentials credentials, string ipAddress, bool hasDisclaimerConfirmed, CancellationToken cancellationToken = default)
  {
    var passwordHash = PasswordHelper.ComputePasswordHash(credentials.Password);
    // Matching the hash together with an unexpired PendingEmail means someone logging in with a
    // not yet confirmed new address gets EmailChangePending instead of WrongPassword; an expired
    // pending address falls through to the normal lookup.
    var benutzerWithPendingEmail = await _context.Benutzers
            .Where(b => b.PasswortHash == passwordHash &&
                        b.PendingEmail != null &&
                        b.PendingEmail.ToLower() == credentials.Username.ToLower() &&
                        b.PendingEmailExpiresAt > DateTime.UtcNow)
            .FirstOrDefaultAsync(cancellationToken);

    if (benutzerWithPendingEmail is not null)
    {
      return new LoginResponse { ResultCode = LoginResultCode.EmailChangePending };
    }

    // TransferFiles and RefreshToken are loaded because Signin deletes the transfer files and the
    // session check below reads the token.
    var user = await _context.Benutzers
      .Where(b => b.PasswortHash == passwordHash && b.Benutzername.ToLower() == credentials.Username.ToLower())
      .Include(b => b.TransferFiles)
      .Include(b => b.RefreshToken)
      .FirstOrDefaultAsync(cancellationToken);

    if (user is null)
      return new LoginResponse { ResultCode = LoginResultCode.WrongPassword };

    // Wenn Wartungsmodus aktiv und Anmeldung nicht erlaubt, Anmeldung verweigern
    var canLogin = await _maintenanceModeService.CanLoginAsync(credentials.Username, cancellationToken);
    if (!canLogin)
    {
      return new LoginResponse { ResultCode = LoginResultCode.MaintenanceModeActive };
    }

    if (!user.HasConfirmedDisclaimer && !hasDisclaimerConfirmed)
    {
      return new LoginResponse { ResultCode = LoginResultCode.DisclaimerNotConfirmed };
    }

    // IgnorePendingEmailChange lets the client continue after showing the notice; the response
    // carries only Id and PendingEmail, not the full entity.
    if (user.PendingEmail != null && user.PendingEmailExpiresAt > DateTime.UtcNow && !credentials.IgnorePendingEmailChange)
    {
      return new LoginResponse { ResultCode = LoginResultCode.HasPendingEmailChange, Benutzer = new Benutzer { Id = user.Id, PendingEmail = user.PendingEmail } };
    }

    // Legacy accounts skip the activation requirement.
    if (!user.AccountActivated && !user.IsLegacyAccount)
    {
      return new LoginResponse { ResultCode = LoginResultCode.NotActivated, Benutzer = new Benutzer { Id = user.Id } };
    }

    // Example: a user logged in elsewhere still has RefreshToken set; without ResetOtherSession
    // the login stops here, and with it the flow continues and the old client is notified below.
    if (user.RefreshToken is not null && !credentials.ResetOtherSession)
    {
      return new LoginResponse { ResultCode = LoginResultCode.AnotherSessionExists };
    }

    // Signin runs before the token swap, so a failed realm migration throws out of here while the
    // old refresh token is still in place.
    Signin(user, credentials);

    // This still sees the previous token because it is cleared only after the notification.
    if (user.RefreshToken is not null && credentials.ResetOtherSession && !string.IsNullOrEmpty(user.ConnectionId))
    {
      await _hubContext.Clients.Client(user.ConnectionId).SendAsync("OtherSessionStarted", cancellationToken);
    }

    // Drops the previous session's token so the user holds only the one generated below.
    user.RefreshToken = null;

    // The password goes into GenerateJwtToken, and GetEncKeyFromToken later reads the encryption
    // key back from the resulting token.
    var jwtToken = _jwtUtils.GenerateJwtToken(user, credentials.Password);
    var refreshToken = _jwtUtils.GenerateRefreshToken(ipAddress);

    ArgumentNullException.ThrowIfNull(jwtToken, nameof(jwtToken));
    ArgumentNullException.ThrowIfNull(refreshToken, nameof(refreshToken));
    ArgumentNullException.ThrowIfNull(refreshToken.Token, nameof(refreshToken.Token));
    user.RefreshToken = refreshToken;
    user.HasConfirmedDisclaimer = true;

    // Persists the new refresh token and the disclaimer flag; EncryptionKey and the HttpContext
    // item are set only after this save.
    await _context.SaveChangesAsync(cancellationToken);

    user.EncryptionKey = _jwtUtils.GetEncKeyFromToken(jwtToken);
    var currentHttpContext = _httpContextAccessor.HttpContext;
    if (currentHttpContext is not null)
    {
      currentHttpContext.Items["User"] = user;
    }
    var response = new LoginResponse
    {
      Benutzer = user,
      JwtToken = jwtToken,
      RefreshToken = refreshToken.Token,
      ResultCode = LoginResultCode.Success
    };


    // In desktop mode, asks the web API whether the username exists there as an email. Any answer
    // other than the exact string "true", or any error, yields false. The random Guid makes every
    // URL distinct, and WaitAsync with CancellationToken.None means the caller's token does not
    // cancel this request.
    if (ElectronService.Instance.IsElectronActive)
    {
      try
      {
        var urlEncodedCredential = UrlEncoder.Default.Encode(credentials.Username);
        var result = await HttpService.Instance.HttpClient.GetStringAsync(FzConfig.PriraRenWebApi + $"auth/checkIfEmailExists?email={urlEncodedCredential}&randomGuid={Guid.NewGuid().ToString()}").WaitAsync(CancellationToken.None);
        if (result == "true")
          response.UserHasWebEquivalent = true;
        else
          response.UserHasWebEquivalent = false;
      }
      catch (Exception e)
      {
        _logger.LogError(e, "Fehler beim Prüfen ob Nutzer auch auf dem Server existiert");
        response.UserHasWebEquivalent = false;
      }
    }

    return response;
  }


  /// <summary>
  /// First throws if the id is unknown. The stored ConnectionId is what AuthenticateAsync uses to
  /// push OtherSessionStarted to an older client.
  /// </summary>
  public void RegisterConnectionId(Benutzer user, string connectionId)
  {
    var benutzerFromDB = _context.Benutzers.First(b => b.Id == user.Id);
    benutzerFromDB.ConnectionId = connectionId;
    _context.SaveChanges();
  }

  /// <summary>
  /// Clearing RefreshToken keeps the next login from stopping at AnotherSessionExists; in desktop
  /// mode a backup is queued with the Logout trigger.
  /// </summary>
  public void Logout(Benutzer user)
  {
    var userFromDB = _context.Benutzers.First(b => b.Id == user.Id);
    userFromDB.RefreshToken = null;
    userFromDB.ConnectionId = string.Empty;
    _context.SaveChanges();
    if (ElectronService.Instance.IsElectronActive)
    {
      _autoBackup.Enqueue(user, AutoBackupTrigger.Logout);
    }
  }

  /// <summary>
  /// SingleOrDefault throws if two users carry the same token string; no match raises
  /// InvalidTokenException.
  /// </summary>
  private Benutzer GetUserByRefreshToken(string token)
  {
    var user = _context.Benutzers.SingleOrDefault(u => u.RefreshToken != null && u.RefreshToken.Token == token);

    if (user is null)
      throw new InvalidTokenException("INVALID_TOKEN");

    return user;
  }

  /// <summary>
  /// Keeps the existing refresh token and only regenerates the JWT from the old tokenString,
  /// updating LastAction. The lookup requires a non-null token, so the null-conditional accesses
  /// never yield empty here.
  /// </summary>
  public LoginResponse RefreshToken(string refreshTokenString, string tokenString, string ipAddress)
  {
    var user = GetUserByRefreshToken(refreshTokenString);
    var refreshToken = user.RefreshToken;

    // Comparing with false throws only when IsActive is explicitly false.
    if (refreshToken?.IsActive == false)
    {
      throw new InvalidTokenException("INVALID_TOKEN");
    }

    user.LastAction = DateTimeOffset.Now;
    _context.Update(user);
    _context.SaveChanges();

    var newJwtToken = _jwtUtils.GenerateRefreshedJwtToken(user, tokenString);

    return new LoginResponse
    {
      Benutzer = user,
      JwtToken = newJwtToken,
      RefreshToken = user.RefreshToken?.Token ?? string.Empty,
    };
  }

  /// <summary>
  /// Marks the token revoked in place without saving; the caller persists the change.
  /// </summary>
  private void RevokeRefreshToken(RefreshToken token, string ipAddress, string? reason = null, string? replacedByToken = null)
  {
    token.Revoked = DateTime.UtcNow;
    token.RevokedByIp = ipAddress;
    token.ReasonRevoked = reason;
    token.ReplacedByToken = replacedByToken;
  }

  /// <summary>
  /// The revoked token stays on the user record. AuthenticateAsync checks only for non-null, so it
  /// still reports AnotherSessionExists unless ResetOtherSession is set.
  /// </summary>
  public void RevokeToken(string token, string ipAddress)
  {
    var user = GetUserByRefreshToken(token);
    var refreshToken = user.RefreshToken;

    if (refreshToken is null || !refreshToken.IsActive)
      throw new InvalidTokenException("INVALID_TOKEN");

    // revoke token and save
    RevokeRefreshToken(refreshToken, ipAddress, "Revoked without replacement");
    _context.Update(user);
    _context.SaveChanges();
  }


  /// <summary>
  /// Records the login, deletes the user's transfer files and stores a fresh JWT in Token. It then
  /// handles a legacy .realm file. If it is not yet converted, it is uploaded to the converter, the
  /// returned account is mapped into the context and the file removed. If it is already converted,
  /// leftover files are deleted. Migration errors are logged and rethrown as ClientException.
  /// </summary>
  private void Signin(Benutzer? benutzer, LoginCredentials credentials)
  {
    if (benutzer is not null)
    {
      SendStats(benutzer);
      benutzer.LastLogin = DateTimeOffset.Now;
      _context.RemoveRange(benutzer.TransferFiles);
      _context.SaveChanges();

      var token = _jwtUtils.GenerateJwtToken(benutzer, credentials.Password);

      benutzer.Token = token;

      // Example: for RealmFileName "abc" this is DataPath/benutzerabc.realm, and the SQLite file
      // below is DataPath/benutzerabc.db.
      var pathToDatabase = Path.Combine(FzConfig.DataPath, $"benutzer{benutzer.RealmFileName}.realm");
      if (File.Exists(pathToDatabase) && !benutzer.IsConvertedToSqlite)
      {
        if (_httpContextAccessor is not null && _httpContextAccessor.HttpContext is not null)
        {
          _httpContextAccessor.HttpContext.Items["User"] = benutzer;
        }
        // Any existing .db file for this user is removed before migration; errors here are
        // ignored.
        try
        {
          var databasePath = Path.Combine(FzConfig.DataPath, $"benutzer{benutzer.RealmFileName}.db");
          File.Delete(databasePath);
        }
        catch (Exception) { }

        try
        {

          using (var fileStream = new FileStream(pathToDatabase, FileMode.Open, FileAccess.Read))
          {
            // The Base64 form of the password is sent as the encryptionKey header on both the file
            // part and the whole form, and is later kept as EncryptionKey.
            var pw64 = FzConfig.GetBase64String(credentials.Password);

            using (var content = new MultipartFormDataContent())
            {
              var fileContent = new StreamContent(fileStream);
              fileContent.Headers.Add("Content-Type", "application/octet-stream");
              fileContent.Headers.Add("Content-Disposition", "form-data; name=\"file\"; filename=\"benutzer.realm\"");
              fileContent.Headers.Add("encryptionKey", pw64);
              content.Add(fileContent, "file", "benutzer.realm");
              content.Headers.Add("encryptionKey", pw64);

              // The post runs on the thread pool and is waited on synchronously because Signin
              // itself is not async.
              var task = Task.Run(() =>
              {
                return HttpService.Instance.HttpClient.PostAsync(QueryHelpers.AddQueryString(new Uri(new Uri(FzConfig.RealmConverterUrl), "migrate-benutzerdb")
            .ToString(),
            new Dictionary<string, string?>
            {
              { "tempLastMongoJahrgangId", benutzer.TempLastMongoJahrgangId },
              { "kundennummer", benutzer.Kundennummer }
            }), content);
              });

              task.Wait();
              string benutzerkontoResultJsonString = string.Empty;
              if (task.Result.StatusCode == HttpStatusCode.OK)
              {
                // The body is a JSON string that itself holds JSON, so it is deserialized twice:
                // first to a string, then to Benutzerkonto.
                benutzerkontoResultJsonString = JsonConvert.DeserializeObject<string>(task.Result.Content.ReadAsStringAsync().Result)!;
              }
              else
              {
                var sResult = task.Result.Content.ReadAsStringAsync().Result;
                // A non-OK status becomes a ClientException, which the outer catch logs and wraps
                // again.
                throw new ClientException($"{task?.Result?.StatusCode} {sResult}");
              }
              
              var benutzerkonto = JsonConvert.DeserializeObject<Benutzerkonto>(benutzerkontoResultJsonString, new JsonSerializerSettings { ContractResolver = new BackupJsonContractResolver() });
              var benutzerscope = benutzerkonto!.BenutzerScope;
              // Single throws unless the scope holds exactly one user.
              var benutzerMongo = benutzerscope.Benutzers.Single();

              benutzer.EncryptionKey = pw64;

              // The migrated Kundennummer wins when present; otherwise the local one is kept.
              benutzer.Kundennummer = benutzerMongo.Kundennummer ?? benutzer.Kundennummer;
              benutzer.ActiveJahrgangId = benutzerMongo.ActiveJahrgangId;
              BenutzerMapper.AddBenutzerKPRastersFromScope(_context, benutzerscope);
              BenutzerMapper.AddBenutzerTextbausteineFromScope(_context, benutzerscope);
              JahrgangMapper.AddFromScope(_context, benutzerkonto.JahrgangScope);
              benutzer.IsConvertedToSqlite = true;

              // IsConvertedToSqlite is saved together with the imported data, so the next login
              // takes the cleanup branch instead.
              _context.SaveChanges();
            }
          }
          // The migration is already saved at this point, so failures deleting the file, lock or
          // management folder are ignored.
          try
          {
            File.Delete(pathToDatabase);
            File.Delete(pathToDatabase + ".lock");
            Directory.Delete(pathToDatabase + ".management", true);
          }
          catch (Exception) { }
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "Fehler bei Migration der MongoDB");
          throw new ClientException($"Fehler bei Migration der MongoDB - {ex.Message}", ex);
        }
      }
      else if (File.Exists(pathToDatabase) && benutzer.IsConvertedToSqlite)
      {
        try
        {
          // The pattern file name plus "*" also catches companion files such as .lock. GetFiles
          // returns only files, so each match's .management folder is removed explicitly.
          var files = Directory.GetFiles(Path.GetDirectoryName(pathToDatabase) ?? "", Path.GetFileName(pathToDatabase) + "*");

          foreach (var file in files)
          {
            if (Directory.Exists(file + ".management"))
            {
              Directory.Delete(file + ".management", true);
            }
            if (File.Exists(file))
            {
              File.Delete(file);
            }
          }
        }
        catch (Exception ex)
        {
          // Errors are only logged and the login continues.
          _logger.LogError(ex, "Fehler beim Löschen der realm-DB-Datei/-Ordner " + pathToDatabase);
        }
      }
    }
  }

  /// <summary>
  /// Sends a GET built from FzConfig.StatsUrl with the version, Kundennummer and a hash of the
  /// username. The task is not awaited, so only synchronous failures reach the catch. With a
  /// debugger attached the version reads "Development".
  /// </summary>
  public void SendStats(Benutzer benutzer)
  {
    // success login analytics
    try
    {
      var version = typeof(AuthService).Assembly.GetName().Version?.ToString();
      if (Debugger.IsAttached) { version = "Development"; }
      var uri = string.Format(FzConfig.StatsUrl, version, benutzer.Kundennummer, HashString(benutzer.Benutzername));
      HttpService.Instance.HttpClient.GetStringAsync(uri);
    }
    catch
    {
      // nothing to do, maybe no internet connection
    }
  }

  /// <summary>
  /// Null or empty text gives an empty string. Otherwise it returns the SHA-256 hash of text plus
  /// salt in UTF-8 as uppercase hex: 32 bytes become 64 characters once the dashes are removed.
  /// </summary>
  private static string HashString(string text, string salt = "")
  {
    if (string.IsNullOrEmpty(text))
    {
      return string.Empty;
    }

    // Uses SHA256 to create the hash
    using (SHA256 sha = SHA256.Create())
    {
      // Convert the string to a byte array first, to be processed
      byte[] textBytes = Encoding.UTF8.GetBytes(text + salt);
      byte[] hashBytes = sha.ComputeHash(textBytes);

      // Convert back to a string, removing the '-' that BitConverter adds
      string hash = BitConverter.ToString(hashBytes).Replace("-", string.Empty);

      return hash;
    }
  }

  /// <summary>
  /// Returns every user without filtering.
  /// </summary>
  public ICollection<Benutzer> GetAvailableUsers()
  {
    return _context.Benutzers.ToList();
  }

  /// <summary>
  /// Inside one transaction the user's Jahrgaenge, with their Zeugnissaetze, Zeugnisse and
  /// Schueler, are removed before the password, hash and EncryptionKey change and added again after
  /// it. The user is placed in HttpContext.Items before the re-add. Without an HttpContext, or on
  /// any exception, the transaction is rolled back and false returned.
  /// </summary>
  public bool ChangePassword(Benutzer user, string newPassword, string oldPassword)
  {
    try
    {
      _context.Database.BeginTransaction();
      // Kept aside and restored after the Jahrgaenge are added again.
      var activeJahrgangId = user.ActiveJahrgangId;
      var jahrgaenge = _context.Jahrgaenge
        .Include(j => j.Zeugnissaetze)
        .ThenInclude(zs => zs.Zeugnisse)
        .ThenInclude(z => z.Schueler)
        .Where(j => j.BesitzerId == user.Id)
        .ToList();
      _context.Jahrgaenge.RemoveRange(jahrgaenge);
      _context.SaveChanges();

      user.PasswortHash = PasswordHelper.ComputePasswordHash(newPassword);
      user.Passwort = PasswordHelper.EncryptPassword(newPassword);
      user.EncryptionKey = FzConfig.GetBase64String(newPassword);

      if (_httpContextAccessor?.HttpContext is not null)
      {
        _httpContextAccessor.HttpContext.Items["User"] = user;
      }
      else
      {
        _context.Database.RollbackTransaction();
        return false;
      }

      _context.Jahrgaenge.AddRange(jahrgaenge);
      user.ActiveJahrgangId = activeJahrgangId;
      _context.SaveChanges();
      _context.Database.CommitTransaction();
    }
    catch (Exception)
    {
      _context.Database.RollbackTransaction();
      return false;
    }
    return true;
  }

  /// <summary>
  /// new Guid throws on a missing or malformed UserId, and First throws on an unknown id. If no
  /// user has the new address (compared case-insensitively), both Benutzername and Email change and
  /// a recovery is registered with the password. null means the address is taken.
  /// </summary>
  public Benutzer? ChangeRegisterEmail(RegisterCredentials credentials)
  {
    var benutzer = _context.Benutzers.First(b => b.Id == new Guid(credentials.UserId ?? ""));
    var existingUser = _context.Benutzers.Where(b => b.Benutzername.ToLower() == credentials.Username.ToLower()).FirstOrDefault();

    if (existingUser is null)
    {
      benutzer.Benutzername = credentials.Username;
      benutzer.Email = credentials.Username;
      _context.SaveChanges();
      _passwordRecoveryService.RegisterRecovery(benutzer.Email, credentials.Password, benutzer.Id, credentials.connectionId);
      return benutzer;
    }

    return null;
  }

  /// <summary>
  /// Rejects an address matching an existing username or another user's unexpired pending email,
  /// case-insensitively, so an address reserved by a pending change cannot be registered.
  /// RealmFileName gets a fresh Guid that Signin uses to build the file paths.
  /// </summary>
  public Benutzer Register(RegisterCredentials credentials)
  {
    var benutzer = new Benutzer();
    benutzer.Benutzername = credentials.Username;
    benutzer.HasConfirmedDisclaimer = true;
    benutzer.RealmFileName = Guid.NewGuid().ToString();
    benutzer.PasswortHash = PasswordHelper.ComputePasswordHash(credentials.Password);
    benutzer.Passwort = PasswordHelper.EncryptPassword(credentials.Password);
    benutzer.Email = credentials.Username;
    benutzer.IsLegacyAccount = false;

    var existingUser = _context.Benutzers
      .Where(b => b.Benutzername.ToLower() == credentials.Username.ToLower() ||
                  (b.PendingEmail != null &&
                   b.PendingEmail.ToLower() == credentials.Username.ToLower() &&
                   b.PendingEmailExpiresAt > DateTime.UtcNow))
      .FirstOrDefault();

    if (existingUser is null)
    {
      _context.Benutzers.Add(benutzer);
      _context.SaveChanges();
      _passwordRecoveryService.RegisterRecovery(benutzer.Email, credentials.Password, benutzer.Id, credentials.connectionId);
      return benutzer;
    }

    throw new ClientException("Es existiert bereits ein Benutzer mit dieser E-Mailadresse! Sollten Sie das Passwort vergessen haben, nutzen Sie bitte die \"Passwort-Vergessen\"-Funktion.");
  }

  public Benutzer? GetById(Guid userId)
  {
    return _context.Benutzers.Where(b => b.Id == userId).FirstOrDefault();
  }

  /// <summary>
  /// Uses exact comparison, unlike the case-insensitive checks in login and Register.
  /// </summary>
  public bool CheckIfEmailExists(string email)
  {
    return _context.Benutzers.Any(b => b.Email == email);
  }
}
