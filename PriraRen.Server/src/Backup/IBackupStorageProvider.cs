namespace PriraRen.Server.Backup;

/// <summary>
/// Speicherziel der Auto-Backups, je Benutzer-Ordner (userKey); ListAsync liefert die neuesten zuerst.
/// </summary>
public interface IBackupStorageProvider
{
    Task SaveAsync(string userKey, string fileName, Stream content, CancellationToken ct = default);
    Task<Stream> GetAsync(string userKey, string fileName, CancellationToken ct = default);
    Task<IReadOnlyList<BackupFileInfo>> ListAsync(string userKey, CancellationToken ct = default);
    Task DeleteAsync(string userKey, string fileName, CancellationToken ct = default);
    Task<bool> ExistsAsync(string userKey, string fileName, CancellationToken ct = default);
}
