using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

/// <summary>
/// Body of the 400 answer for a ClientException.
/// </summary>
[ExportTsInterface]
public class ClientExceptionDto
{
    public string Message { get; set; } = string.Empty;
    public string? Type { get; set; }
    public bool Dismissable { get; set; }
}
