namespace PriraRen.Server.Backup;

/// <summary>
/// Speicherziel für Auto-Backups
/// </summary>
public enum BackupStorageProviderType
{
    /// <summary>
    /// Lokales Dateisystem (mit FzConfig.AutosaveDataPath)
    /// </summary>
    Local = 0,

    /// <summary>
    /// S3-kompatibler Object-Storage (AWS S3, MinIO, lokales S3Mock, etc.)
    /// </summary>
    S3 = 1
}
