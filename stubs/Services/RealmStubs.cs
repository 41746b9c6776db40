// Stand-in for the legacy Realm converter (FzConfig.RealmConverterUrl, default <ServicesUrl>realm/): it takes the
// uploaded database (form part "file") and answers with its data as a JSON string whose content is JSON, as the
// program reads it. No package here reads Realm files, so the "database" a run uploads is that JSON itself; a file
// that is no JSON cannot be converted (422). migrate-benutzerdb also refuses a request without the encryptionKey
// header (401), as the converter cannot open a user database without its key.
using System.Text.Json;

static class RealmStubs
{
    public static void MapRealm(this WebApplication app, string dataPath)
    {
        app.MapPost("/realm/migrate-zentraldb", Convert);
        app.MapPost("/realm/migrate-benutzerdb", async (HttpRequest request) =>
            request.Headers.ContainsKey("encryptionKey") ? await Convert(request) : Results.Text("encryptionKey fehlt", statusCode: 401));
    }

    private static async Task<IResult> Convert(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        var file = form.Files.GetFile("file");
        if (file == null)
            return Results.Text("Keine Datei", statusCode: 400);
        using var reader = new StreamReader(file.OpenReadStream());
        var content = await reader.ReadToEndAsync();
        try
        {
            using var _ = JsonDocument.Parse(content);
        }
        catch (JsonException)
        {
            return Results.Text("Datenbank kann nicht gelesen werden", statusCode: 422);
        }
        return Results.Text(JsonSerializer.Serialize(content), "application/json");
    }
}
