namespace PriraRen.Server.ContentModel;

/// <summary>
/// Where an account stands with the password-recovery service; stored by name in Benutzer.
/// </summary>
public enum PasswordRecoveryRegistrationState
{
    NotConfigured,
    Registering,
    Registered,
    Revoked,
    RecoveryRequestCompleted
}
