using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Koennensprofil;

/// <summary>
/// Outcome of uploading one area of a competence profile (or the header row, "Kopfbereich").
/// </summary>
[ExportTsInterface]
public class UpdateRasterBereichResult
{
    public int? Version { get; set; }
    public int? ServerVersion { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public UpdateRasterResultCode Result { get; set; }

    public string Bereich { get; set; } = string.Empty;
}

/// <summary>
/// What happened to one area on upload.
/// </summary>
public enum UpdateRasterResultCode
{
    NothingToDo,
    ServerResultNewer,
    Updated,
    Overwriting,
    NotFoundOnServer,
    ServerError,
    ServerErrorNotOverwriting
}
