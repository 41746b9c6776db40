using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

/// <summary>
/// Version and support data shown by /api/info.
/// </summary>
[ExportTsInterface]
public class RenvodorVersionInfo
{
    public string Copyright { get; set; } = string.Empty;
    public string ServerVersion { get; set; } = string.Empty;
    public string InfoUrl { get; set; } = string.Empty;
    public string SupportMail { get; set; } = string.Empty;
    public string Hotline { get; set; } = string.Empty;
}
