// Stand-in for the maker's licence server: the product and licence catalogue (FzConfig.VersionInfoUrl) and the
// licence files (FzConfig.LizenzDlUrl). It refuses every request, always: no licence is ever issued here.
static class LizenzStubs
{
    public static void MapLizenz(this WebApplication app, string dataPath)
    {
        app.MapGet("/lizenz/{**rest}", () => Results.Text("Lizenzserver-Stand-in: keine Lizenz", statusCode: StatusCodes.Status403Forbidden));
    }
}
