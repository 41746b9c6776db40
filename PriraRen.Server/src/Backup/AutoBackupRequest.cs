namespace PriraRen.Server.Backup;

/// <summary>
/// Ein Job, den der <see cref="AutoBackupWorkerService"/> später verarbeitet.
/// </summary>
public record AutoBackupRequest(
    Guid BenutzerId,
    string UserKey,
    AutoBackupTrigger Trigger);
