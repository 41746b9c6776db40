// Stand-in for the text-module server (FzConfig TextbausteinUploadUrl, TextbausteinInfoUrl, TextbausteinDlUrl):
// keeps the last upload per customer number with its time and origin under <STUBS_DATA>/textbausteine.
// Upload answers OK, info answers "<time>\n<origin>" (404 before the first upload), download answers the zip.
static class TextbausteinStubs
{
    public static void MapTextbaustein(this WebApplication app, string dataPath)
    {
        var folder = Directory.CreateDirectory(Path.Combine(dataPath, "textbausteine")).FullName;
        string PathOf(string kundennummer, string ext) => Path.Combine(folder, Path.GetFileName(kundennummer) + ext);

        app.MapPost("/textbausteine/upload", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var kundennummer = form["kundennr"].ToString();
            var zip = form.Files["textbausteine"];
            if (string.IsNullOrEmpty(kundennummer) || zip == null)
                return "Fehler: kundennr und textbausteine fehlen";
            await using (var target = File.Create(PathOf(kundennummer, ".zip")))
                await zip.CopyToAsync(target);
            await File.WriteAllTextAsync(PathOf(kundennummer, ".info"), $"{DateTime.Now:dd.MM.yyyy HH:mm:ss}\n{form["upload-origin"]}");
            return "OK";
        });

        app.MapGet("/textbausteine/info", (string kundennummer) =>
            File.Exists(PathOf(kundennummer, ".info")) ? Results.Text(File.ReadAllText(PathOf(kundennummer, ".info"))) : Results.NotFound());

        app.MapGet("/textbausteine/download", (string kundennummer) =>
            File.Exists(PathOf(kundennummer, ".zip")) ? Results.File(PathOf(kundennummer, ".zip"), "application/zip") : Results.NotFound());
    }
}
