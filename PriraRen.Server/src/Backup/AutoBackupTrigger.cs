namespace PriraRen.Server.Backup;

/// <summary>
/// Auslöser eines Auto-Backup-Auftrags; wird nur protokolliert.
/// </summary>
public enum AutoBackupTrigger
{
    BeforeDelete,
    Logout
}
