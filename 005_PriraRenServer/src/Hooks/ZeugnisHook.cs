using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Hooks;

/// <summary>
/// State-specific adjustments of a report's content, applied before the caller saves it with
/// UpdateContentString. The rules per state are not filled in yet, so both hooks leave the content
/// as it is.
/// </summary>
public static class ZeugnisHook
{
    public static void InitForBundesland(string? bundesland, ZeugnisContainer zeugnis)
    {
    }

    public static void CopyForBundesland(string? bundesland, ZeugnisContainer vorgaenger, ZeugnisContainer neu)
    {
    }
}
