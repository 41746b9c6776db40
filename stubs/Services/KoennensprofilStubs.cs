// Stand-in for the competence-profile (Koennensprofil) server: FzConfig's KoennensprofilUploadUrl,
// KoennensprofilDlUrl and KoennensprofilCheckUrl. An upload stores one area per customer number, state,
// grade and area name under <data>/koennensprofil, with a version that rises by one with each upload.
// The download answers "version:<n>|" plus the stored payload (published and eigene: this customer's own,
// version 0 and nothing for an area never uploaded; common: the items the other customers uploaded for the
// same state, grade and area, without a version); the check answers
// one line "version;bereich;count" per stored area of the customer.
using System.Text.RegularExpressions;

static class KoennensprofilStubs
{
    public static void MapKoennensprofil(this WebApplication app, string dataPath)
    {
        var root = Path.Combine(dataPath, "koennensprofil");
        string Folder(string? kundennummer, string? bundesland, string? klassenstufe) =>
            Path.Combine(root, Path.GetFileName(kundennummer ?? ""), Path.GetFileName(bundesland ?? ""), Path.GetFileName(klassenstufe ?? ""));

        app.MapPost("/koennensprofil/upload", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["kpfile"];
            if (file == null || string.IsNullOrEmpty(form["bereichsname"])) return Results.BadRequest("kpfile und bereichsname fehlen");
            var folder = Folder(form["kundennr"], form["bundesland"], form["klassenstufe"]);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileName(form["bereichsname"].ToString()));
            var version = File.Exists(path) ? Version(File.ReadAllText(path)) + 1 : 1;
            using var reader = new StreamReader(file.OpenReadStream());
            File.WriteAllText(path, $"version:{version}|" + await reader.ReadToEndAsync());
            return Results.Text("OK");
        });

        app.MapGet("/koennensprofil/check/{funktion}", (string funktion, string kundennummer, string klassenstufe, string bundesland) =>
        {
            var folder = Folder(kundennummer, bundesland, klassenstufe);
            var lines = Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(f => (Name: Path.GetFileName(f), Text: File.ReadAllText(f)))
                    .Select(a => $"{Version(a.Text)};{a.Name};{Regex.Matches(Payload(a.Text), "^\"[^\"]*\";", RegexOptions.Multiline).Count}")
                : [];
            return Results.Text(string.Join("\n", lines));
        });

        app.MapGet("/koennensprofil/{funktion}", (string funktion, string kundennummer, string bereich, string klassenstufe, string bundesland) =>
        {
            if (funktion == "common")
            {
                var others = Directory.Exists(root) ? Directory.GetDirectories(root).Where(d => Path.GetFileName(d) != kundennummer) : [];
                var texts = others.Select(d => Path.Combine(Folder(Path.GetFileName(d), bundesland, klassenstufe), Path.GetFileName(bereich)))
                    .Where(File.Exists).Select(f => Payload(File.ReadAllText(f)).TrimEnd() + "\n");
                return Results.Text("version:-1|" + string.Concat(texts));
            }
            var path = Path.Combine(Folder(kundennummer, bundesland, klassenstufe), Path.GetFileName(bereich));
            return Results.Text(File.Exists(path) ? File.ReadAllText(path) : "version:0|");
        });
    }

    private static int Version(string stored) => int.Parse(stored[8..stored.IndexOf('|')]);

    private static string Payload(string stored) => stored[(stored.IndexOf('|') + 1)..];
}
