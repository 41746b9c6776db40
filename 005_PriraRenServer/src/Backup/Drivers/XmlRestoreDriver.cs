using System.IO.Compression;

namespace PriraRen.Server.Backup.Drivers;

/// <summary>
/// Restores legacy XML-era backups. Not implemented yet: it recognises no archive, so such a backup
/// is refused as an unknown format.
/// </summary>
public class XmlRestoreDriver : IRestoreDriver
{
    public bool CanRestore(ZipArchive archive) => false;

    public Task Restore(ZipArchive archive, string password) => throw new NotSupportedException();
}
