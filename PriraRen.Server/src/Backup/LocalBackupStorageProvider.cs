/*
 * Stores auto-backup files on the local file system, one directory per user key under
 * FzConfig.AutosaveDataPath. SaveAsync creates or overwrites a file, GetAsync opens one for
 * asynchronous reading, ListAsync returns the user's zip files, and DeleteAsync and ExistsAsync
 * check the same combined path. A missing directory or file gives an empty list, false or a no-op,
 * except in GetAsync, which throws.
 */
namespace PriraRen.Server.Backup;

/// <summary>
/// Metadaten für eine Sicherungs-Datei
/// </summary>
public record BackupFileInfo(
    string FileName,
    long Size,
    DateTime LastModified);

/// <summary>
/// Lokaler Speicher (Filesystem)
/// </summary>
public class LocalBackupStorageProvider : IBackupStorageProvider
{

    private string GetUserDir(string userKey)
        => Path.Combine(Config.FzConfig.AutosaveDataPath, userKey);

    public async Task SaveAsync(
        string userKey,
        string fileName,
        Stream content,
        CancellationToken ct = default)
    {
        var userDir = GetUserDir(userKey);
        // CreateDirectory also creates any missing parent directories.
        if (!Directory.Exists(userDir))
        {
            Directory.CreateDirectory(userDir);
        }

        var filePath = Path.Combine(userDir, fileName);
        // FileMode.Create truncates an existing file of the same name; the final true turns on
        // asynchronous I/O.
        await using var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
        // Copies from the content stream's current position; disposing content stays with the
        // caller.
        await content.CopyToAsync(fs, ct);
    }

    public Task<Stream> GetAsync(
        string userKey,
        string fileName,
        CancellationToken ct = default)
    {
        var filePath = Path.Combine(GetUserDir(userKey), fileName);

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"Backup-Datei nicht gefunden: {fileName}", filePath);
        }

        // The caller owns and must dispose the returned stream; FileShare.Read lets other readers
        // open the file meanwhile.
        Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true);
        return Task.FromResult(stream);
    }

    public Task< System.Collections.Generic.IReadOnlyList<BackupFileInfo>> ListAsync(
        string userKey,
        CancellationToken ct = default)
    {
        var userDir = GetUserDir(userKey);

        if (!Directory.Exists(userDir))
        {
            return Task.FromResult<IReadOnlyList<BackupFileInfo>>(Array.Empty<BackupFileInfo>());
        }

        // Sorting is by file name in descending string order, so it matches age only when names
        // carry a fixed-width timestamp; LastModified is reported in UTC.
        var infos = Directory.GetFiles(userDir, "*.zip")
            .Select(f => new FileInfo(f))
            .OrderByDescending(f => f.Name) // Nach Zeitstempel im Dateinamen
            .Select(f => new BackupFileInfo(
                f.Name,
                f.Length,
                f.LastWriteTimeUtc))
            .ToList();

        return Task.FromResult<IReadOnlyList<BackupFileInfo>>(infos);
    }

    public Task DeleteAsync(
        string userKey,
        string fileName,
        CancellationToken ct = default)
    {
        var filePath = Path.Combine(GetUserDir(userKey), fileName);

        // A missing file is ignored, so a repeated delete does not throw.
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        return Task.CompletedTask;
    }

    public Task<bool> ExistsAsync(
        string userKey,
        string fileName,
        CancellationToken ct = default)
    {
        var filePath = Path.Combine(GetUserDir(userKey), fileName);
        return Task.FromResult(File.Exists(filePath));
    }
}
