// Stand-in for the transfer server (FzConfig TransferUploadUrl, TransferDownloadUrl): keeps each uploaded transfer
// file under <STUBS_DATA>/transfer/<customer number>/<new PIN>.fzt, answers exactly "PIN:<pin>", serves the file
// back by customer number and PIN, and 404 for an unknown PIN.
static class TransferStubs
{
    public static void MapTransfer(this WebApplication app, string dataPath)
    {
        var folder = Directory.CreateDirectory(Path.Combine(dataPath, "transfer")).FullName;
        string PathOf(string kundennummer, string pin) => Path.Combine(folder, Path.GetFileName(kundennummer), Path.GetFileName(pin) + ".fzt");

        app.MapPost("/transfer/upload", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var kundennummer = form["kundennr"].ToString();
            var file = form.Files["transferfile"];
            if (string.IsNullOrEmpty(kundennummer) || file == null)
                return Results.BadRequest("kundennr und transferfile fehlen");
            var pin = Guid.NewGuid().ToString("N")[..8];
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(kundennummer, pin))!);
            await using (var target = File.Create(PathOf(kundennummer, pin)))
                await file.CopyToAsync(target);
            return Results.Text("PIN:" + pin);
        });

        app.MapGet("/transfer/download", (string kundennummer, string pin) =>
            File.Exists(PathOf(kundennummer, pin)) ? Results.File(PathOf(kundennummer, pin), "application/zip") : Results.NotFound());
    }
}
