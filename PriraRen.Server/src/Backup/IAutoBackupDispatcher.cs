namespace PriraRen.Server.Backup;

/// <summary>
/// Nimmt Auto-Backup-Aufträge für den <see cref="AutoBackupWorkerService"/> entgegen.
/// </summary>
public interface IAutoBackupDispatcher
{
    bool Enqueue(AutoBackupRequest request);
}
