using System.ComponentModel.DataAnnotations;
using PriraRen.Server.Config;

namespace PriraRen.Server.Backup;

/// <summary>
/// Konfiguration für verschlüsselte Auto-Sicherungen
/// </summary>
public class AutoBackupSettings
{
    /// <summary>
    /// Konfigurations-Sektion in appsettings.json
    /// </summary>
    public const string SectionName = "AutoBackup";

    /// <summary>
    /// Speichertyp für Auto-Backups.
    /// Default: Local (lokales Schreiben mit <see cref="FzConfig.AutosaveDataPath"/>).
    /// </summary>
    [Required]
    public BackupStorageProviderType StorageProvider { get; set; } = BackupStorageProviderType.Local;

    /// <summary>
    /// Maximale Anzahl Backups pro User.
    /// Default: 25 Backups pro User.
    /// </summary>
    [Range(1, 1000)]
    public int MaxBackupCount { get; set; } = 25;

    /// <summary>
    /// Optionaler Prefix (Ordner) in S3 für Auto-Backups.
    /// Beispiel: "autosicherungen/" (schreibt nach autosicherungen/{UserKey}/...)
    /// </summary>
    public string S3Prefix { get; set; } = "autosicherungen/";

    /// <summary>
    /// S3 Bucket-Name für Backup-Speicherung
    /// </summary>
    public string? S3BucketName { get; set; }

    /// <summary>
    /// S3 Service-URL (z.B. http://localhost:8331 für lokales S3Mock).
    /// Nur für S3-Provider nötig.
    /// </summary>
    public string? S3Endpoint { get; set; }

    /// <summary>
    /// S3 Access-Key
    /// </summary>
    public string? S3AccessKey { get; set; }

    /// <summary>
    /// S3 Secret-Key
    /// </summary>
    public string? S3SecretKey { get; set; }
}
