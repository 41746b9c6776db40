using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Backup;

/// <summary>
/// DTO für Backup-Informationen
/// </summary>
[ExportTsInterface]
public class BackupDto
{
    /// <summary>
    /// Benutzername
    /// </summary>
    public string BenutzerName { get; set; } = string.Empty;

    /// <summary>
    /// Datum der Sicherung (DD.MM.YYYY Format)
    /// </summary>
    public string Date { get; set; } = string.Empty;

    /// <summary>
    /// Uhrzeit der Sicherung (HH:mm:ss Format)
    /// </summary>
    public string Time { get; set; } = string.Empty;

    /// <summary>
    /// Dateiname inkl. Verzeichnis/Prefix
    /// </summary>
    public string FullFilename { get; set; } = string.Empty;

    /// <summary>
    /// Dateiname (Zeitstempel)
    /// </summary>
    public string Filename { get; set; } = string.Empty;

    /// <summary>
    /// Dateigröße
    /// </summary>
    public string Filesize { get; set; } = string.Empty;
}
