namespace PriraRen.Server.Koennensprofil;

/// <summary>
/// One subject of a state's competence profile and its areas; a null area means the subject is a
/// single area.
/// </summary>
public class AvailableKpiBereich
{
    public string Key { get; set; } = string.Empty;
    public IEnumerable<string?> Bereiche { get; set; } = [];
}

/// <summary>
/// Catalogue of the competence-profile subjects per state and the area names the profile server
/// uses. The catalogue is not filled in yet: every state has no subjects, and area keys map to
/// themselves.
/// </summary>
public static class KPMapping
{
    public static IEnumerable<AvailableKpiBereich> GetRlpKpBereiche(string klassenstufe) => [];

    public static IEnumerable<AvailableKpiBereich> GetHeKpBereiche() => [];

    public static IEnumerable<AvailableKpiBereich> GetBwKpBereiche() => [];

    public static IEnumerable<AvailableKpiBereich> GetNdsKpBereiche() => [];

    public static string? NewToOldKPBereich(string fachBereich, string? bundesland) => fachBereich;
}
