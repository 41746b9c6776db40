using PriraRen.Server.ContentModel;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

/// <summary>
/// Body of a sign-in; the password comes as plain text.
/// </summary>
[ExportTsInterface]
public class LoginCredentials
{
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public bool ResetOtherSession { get; set; }
    public bool IgnorePendingEmailChange { get; set; }
}

/// <summary>
/// Outcome of a sign-in. Travels as a number; Success must stay 0, since a token refresh leaves the
/// code unset.
/// </summary>
public enum LoginResultCode
{
    Success = 0,
    WrongPassword = 1,
    MaintenanceModeActive = 2,
    DisclaimerNotConfirmed = 3,
    HasPendingEmailChange = 4,
    NotActivated = 5,
    AnotherSessionExists = 6,
    EmailChangePending = 7
}

/// <summary>
/// Answer of sign-in and token refresh. RefreshToken is never null, because it is always written to
/// the cookie.
/// </summary>
[ExportTsInterface]
public class LoginResponse
{
    public LoginResultCode ResultCode { get; set; }
    public Benutzer? Benutzer { get; set; }
    public string JwtToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public bool UserHasWebEquivalent { get; set; }
}

/// <summary>
/// Body of a registration or a change of the registered address; name and password arrive
/// Base64-encoded.
/// </summary>
[ExportTsInterface]
public class RegisterCredentials
{
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string? UserId { get; set; }
    public string connectionId { get; set; } = string.Empty;
}

/// <summary>
/// Answer of a password change.
/// </summary>
[ExportTsInterface]
public class ChangePasswordResult
{
    public bool PasswordChanged { get; set; }
    public string Token { get; set; } = string.Empty;
    public bool RecoveryRegistered { get; set; }
    public string RecoveryEmail { get; set; } = string.Empty;
}
