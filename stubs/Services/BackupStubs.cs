// Stand-in for the legacy Realm converter (FzConfig.RealmConverterUrl, default <ServicesUrl>realm/), which turns an
// old .realm account file into the program's account and school-year scopes. No served package reads Realm files,
// so this stand-in takes the uploaded file's own content as the converted scopes (JSON) and answers it, as the
// caller expects, as a JSON string. A request without the encryptionKey header is refused.
using System.Text.Json;

static class BackupStubs
{
    public static void MapBackup(this WebApplication app, string dataPath)
    {
        app.MapPost("/realm/migrate-benutzerdb", async (HttpRequest request) =>
        {
            if (string.IsNullOrEmpty(request.Headers["encryptionKey"]))
                return Results.Unauthorized();
            var file = (await request.ReadFormAsync()).Files["file"];
            if (file == null)
                return Results.BadRequest();
            using var reader = new StreamReader(file.OpenReadStream());
            return Results.Content(JsonSerializer.Serialize(await reader.ReadToEndAsync()), "application/json");
        });
    }
}
