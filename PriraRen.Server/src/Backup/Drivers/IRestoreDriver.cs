using System.IO.Compression;

namespace PriraRen.Server.Backup.Drivers;

/// <summary>
/// Restores one backup format into the account tracked by the request's context; BackupService
/// asks each registered driver in turn.
/// </summary>
public interface IRestoreDriver
{
    bool CanRestore(ZipArchive archive);
    Task Restore(ZipArchive archive, string password);
}
