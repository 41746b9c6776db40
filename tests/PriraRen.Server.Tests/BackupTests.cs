/*
 * Integration tests for the backup HTTP API, run against an in-process server. Each test signs in
 * a fresh licensed user with a random kundennummer and saves content through overrideZeugnisse. It
 * then backs up, lists or restores, and checks the pupils' names read back from Jahrgang/getAll.
 * Zip and Unzip build and read archives in memory, so tests can inspect the server's output and
 * also craft realm and legacy XML archives. BackupTests share one BackupServer fixture that keeps
 * three auto-backups. S3BackupTests reuse the internal static helpers against a local S3 emulator
 * that keeps two, so users are kept apart only by their kundennummer.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraRen.Data.Tools;
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;
using Xunit;

namespace PriraRen.Server.Tests;

public class BackupServer : StubbedServer
{
    /// <summary>
    /// Caps retained auto-backups at three; AutoBackupsAreStagedListedRotatedAndRestored depends on
    /// the list staying at exactly three after more backups are made.
    /// </summary>
    public BackupServer() : base(("AutoBackup__MaxBackupCount", "3")) { }
}

public class BackupTests : IClassFixture<BackupServer>
{
    /// <summary>
    /// Serves both as the sign-in password and as the backup encryption password, so every backup
    /// these tests create can be decrypted with Key.
    /// </summary>
    internal const string Password = "Geheim-123";
    /// <summary>
    /// Base64 of the UTF-8 bytes of Password: the same value WithPassword sends by default, what
    /// StringEncryptionHelper.Decrypt is given, and what exportToLocal receives as passwort.
    /// </summary>
    private static readonly string Key = Convert.ToBase64String(Encoding.UTF8.GetBytes(Password));
    /// <summary>
    /// Shared by every test in the class through the fixture, so database and backup folders
    /// accumulate state across tests.
    /// </summary>
    private readonly ServerFactory _factory;

    public BackupTests(BackupServer server) => _factory = server.Factory;

    /// <summary>A signed-in user whose customer number has a licence row.</summary>
    internal static async Task<(HttpClient Client, string Kundennummer)> LicensedUserAsync(ServerFactory factory)
    {
        // Eight hex characters of a new GUID after a K, e.g. "K3f2a9c1b", so each test gets its
        // own user in the shared database.
        var kundennummer = "K" + Guid.NewGuid().ToString("N")[..8];
        // The licence row has to exist before sign-in; SL is the default Bundesland that
        // AddJahrgangAsync also uses.
        factory.AddToDatabase(new Schullizenz(new XmlSchullizenz { Kundennummer = kundennummer, BundeslandShortCut = "SL" }));
        return (await factory.SignedInClientAsync(kundennummer, Password), kundennummer);
    }

    /// <summary>Saves a school year with one report set, pupil and report through overrideZeugnisse.</summary>
    internal static async Task<Guid> AddJahrgangAsync(HttpClient client, string kundennummer, string schuelerName, string bundesland = "SL")
    {
        // Fresh ids on every call mean a second call adds another Jahrgang instead of replacing
        // the first, which is how the round-trip test ends up with both "Alt" and "Neu".
        Guid jahrgang = Guid.NewGuid(), zeugnissatz = Guid.NewGuid(), schueler = Guid.NewGuid();
        // Each contentString is JSON text carried as a string; the doubled braces become literal
        // braces, and schuelerName is inserted unescaped, so it must not contain quotes or
        // backslashes.
        var scope = new
        {
            jahrgaenge = new[] { new { id = jahrgang, kundennummer, bundesland, contentString = "{}" } },
            zeugnissaetze = new[] { new { id = zeugnissatz, jahrgangId = jahrgang, schuljahr = DateTime.Now.Year, halbjahr = 0, klassenstufe = 3, contentString = "{\"klassenbezeichnung\":\"3a\"}" } },
            schuelers = new[] { new { id = schueler, jahrgangId = jahrgang, contentString = $"{{\"name\":\"{schuelerName}\",\"vorname\":\"Max\",\"isAktiv\":true}}" } },
            zeugnisse = new[] { new { id = Guid.NewGuid(), schuelerId = schueler, zeugnissatzId = zeugnissatz, contentString = "{}" } },
        };
        var response = await client.PostAsJsonAsync($"/api/Import/overrideZeugnisse?jahrgangId={jahrgang}", scope);
        // The response body becomes the assertion message, so a server error shows its text in the
        // failing test.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return jahrgang;
    }

    /// <summary>The pupils' names of the user's school years, and the school years.</summary>
    internal static async Task<(List<string> Schueler, JArray Jahrgaenge)> ContentAsync(HttpClient client)
    {
        // activeScope carries the same collections that AddJahrgangAsync posts, with each item's
        // content still a JSON string.
        var scope = JObject.Parse(await client.GetStringAsync("/api/Jahrgang/getAll"))["activeScope"]!;
        // Sorted so that comparisons such as ["Alt", "Neu"] do not depend on the order the server
        // returns pupils in.
        var schueler = scope["schuelers"]!.Select(s => (string)JObject.Parse((string)s["contentString"]!)["name"]!).OrderBy(n => n).ToList();
        return (schueler, (JArray)scope["jahrgaenge"]!);
    }

    /// <summary>
    /// Tests treat element 0 as the newest backup and read its filename, date and time fields.
    /// </summary>
    internal static async Task<JArray> BackupListAsync(HttpClient client) => JArray.Parse(await client.GetStringAsync("/api/Backup/getAll"));

    internal static HttpRequestMessage WithPassword(HttpMethod method, string url, string password = Password)
    {
        var request = new HttpRequestMessage(method, url);
        // The header carries base64 of the UTF-8 password rather than plain text; with the default
        // password this equals Key.
        request.Headers.Add("password", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
        return request;
    }

    private static async Task<HttpResponseMessage> CombinedRestoreAsync(HttpClient client, byte[] zip, string password = Password)
    {
        var request = WithPassword(HttpMethod.Post, "/api/Backup/combinedRestore", password);
        // The server reads the upload from the multipart field "file"; the file name backup.zip is
        // the same for every format tested.
        request.Content = new MultipartFormDataContent { { new ByteArrayContent(zip), "file", "backup.zip" } };
        return await client.SendAsync(request);
    }

    private static byte[] Zip(params (string Name, byte[] Content)[] entries)
    {
        using var stream = new MemoryStream();
        // The archive must be disposed before ToArray because the central directory is written on
        // dispose; MemoryStream.ToArray still works after the archive has closed the stream.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            foreach (var (name, content) in entries)
                using (var entry = archive.CreateEntry(name).Open())
                    entry.Write(content);
        return stream.ToArray();
    }

    private static Dictionary<string, byte[]> Unzip(byte[] zip)
    {
        using var archive = new ZipArchive(new MemoryStream(zip));
        // Keys are full entry paths, e.g. "daten/benutzer.realm"; duplicate entry names would make
        // ToDictionary throw.
        return archive.Entries.ToDictionary(e => e.FullName, e =>
        {
            using var ms = new MemoryStream();
            e.Open().CopyTo(ms);
            return ms.ToArray();
        });
    }

    [Theory]
    [InlineData("/api/Backup/checkWriteAccess", "true")]
    [InlineData("/api/Backup/checkIfElectron", "false")]
    public async Task DesktopChecksAnswerWithoutSignIn(string path, string expected)
    {
        // Uses a client without sign-in, so these two endpoints must answer anonymous requests.
        Assert.Equal(expected, await _factory.CreateClient().GetStringAsync(path));
    }

    [Fact]
    public async Task UserBackupRoundTripRestoresAfterASafetyCopy()
    {
        var (client, kundennummer) = await LicensedUserAsync(_factory);
        await AddJahrgangAsync(client, kundennummer, "Alt");
        var zip = await client.GetByteArrayAsync("/api/Backup/createUserBackup");

        var entries = Unzip(zip);
        // benutzer.json is plain JSON, while jahrgang.json is encrypted with Key.
        var benutzer = JObject.Parse(Encoding.UTF8.GetString(entries["benutzer.json"]));
        Assert.Equal(kundennummer, (string)benutzer["Benutzers"]![0]!["Kundennummer"]!);
        // In the decrypted JSON the name sits inside a contentString, so it appears as \"Alt\";
        // unescaping the quotes lets a plain "Alt" match.
        Assert.Contains("\"Alt\"", StringEncryptionHelper.Decrypt(entries["jahrgang.json"], Key).Replace("\\\"", "\""));

        await AddJahrgangAsync(client, kundennummer, "Neu");
        Assert.Equal(["Alt", "Neu"], (await ContentAsync(client)).Schueler);
        // Counted just before the restore, so that the +1 below can only come from the safety copy
        // the restore makes.
        var backups = (await BackupListAsync(client)).Count;

        var response = await CombinedRestoreAsync(client, zip);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        // The restore replaces the whole content: "Neu", added after the backup, is gone.
        Assert.Equal(["Alt"], (await ContentAsync(client)).Schueler);
        Assert.Equal(backups + 1, (await BackupListAsync(client)).Count);
    }

    [Fact]
    public async Task AutoBackupsAreStagedListedRotatedAndRestored()
    {
        var (client, kundennummer) = await LicensedUserAsync(_factory);
        var jahrgang = await AddJahrgangAsync(client, kundennummer, "Auto");
        // Saving the Jahrgang alone already produced one backup.
        Assert.Single(await BackupListAsync(client));
        // Three more requests make four backups in all, but the cap of three keeps only the newest
        // three.
        for (var i = 0; i < 3; i++)
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/Backup/createAutoBackup")).StatusCode);

        var list = await BackupListAsync(client);
        Assert.Equal(3, list.Count);
        var newest = list[0];
        Assert.Matches(@"^\d{2}:\d{2}:\d{2}$", (string)newest["time"]!);
        // Date and time are formatted separately from the filename, with the date as dd.MM.yyyy in
        // the server's local time.
        Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), (string)newest["date"]!);
        Assert.Matches(@"^\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}-\d{3}_lehrer-.*\.zip$", (string)newest["filename"]!);

        // Deleting adds another backup. Restoring it below brings back "Auto", so it holds the
        // data as it was before the deletion.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Jahrgang/deleteJahrgang?idJahrgang={jahrgang}")).StatusCode);
        Assert.Empty((await ContentAsync(client)).Schueler);
        list = await BackupListAsync(client);
        Assert.Equal(3, list.Count);
        Assert.NotEqual((string)newest["filename"], (string)list[0]["filename"]);

        // throwsCryptographicException=false is the only difference from the S3 test's restore
        // request; both send the password header.
        var restore = WithPassword(HttpMethod.Get, $"/api/Backup/restore?filename={list[0]["filename"]}&throwsCryptographicException=false");
        var response = await client.SendAsync(restore);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        Assert.Equal(["Auto"], (await ContentAsync(client)).Schueler);
    }

    [Fact]
    public async Task RestoreRefusesWrongPasswordUnknownFormatAndUnknownFile()
    {
        var (client, kundennummer) = await LicensedUserAsync(_factory);
        await AddJahrgangAsync(client, kundennummer, "Bleibt");
        var zip = await client.GetByteArrayAsync("/api/Backup/createUserBackup");

        var wrongPassword = await CombinedRestoreAsync(client, zip, "Falsch-456");
        Assert.Equal(HttpStatusCode.BadRequest, wrongPassword.StatusCode);
        // Each rejection is checked by status code and by a fixed text in the body.
        Assert.Contains("Passwort ist nicht korrekt", await wrongPassword.Content.ReadAsStringAsync());

        var unknown = await CombinedRestoreAsync(client, Zip(("notizen.txt", [1, 2, 3])));
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains("Unbekanntes Archiv-Format", await unknown.Content.ReadAsStringAsync());

        // A file name that is not listed yields 500, not 400 as the two rejections above do.
        var missing = await client.SendAsync(WithPassword(HttpMethod.Get, "/api/Backup/restore?filename=gibt-es-nicht.zip&throwsCryptographicException=true"));
        Assert.Equal(HttpStatusCode.InternalServerError, missing.StatusCode);
        Assert.Contains("Backup-Datei nicht gefunden", await missing.Content.ReadAsStringAsync());

        // None of the three failed restores touched the existing data.
        Assert.Equal(["Bleibt"], (await ContentAsync(client)).Schueler);
    }

    [Fact]
    public async Task RealmBackupIsRestoredThroughTheConverter()
    {
        var (source, kundennummer) = await LicensedUserAsync(_factory);
        await AddJahrgangAsync(source, kundennummer, "Realm");
        var entries = Unzip(await source.GetByteArrayAsync("/api/Backup/createUserBackup"));
        // Builds an entry with a .realm name whose content is JSON holding the source user's
        // BenutzerScope and decrypted JahrgangScope; the converter must accept this shape.
        var konto = $"{{\"BenutzerScope\":{Encoding.UTF8.GetString(entries["benutzer.json"])},\"JahrgangScope\":{StringEncryptionHelper.Decrypt(entries["jahrgang.json"], Key)}}}";

        // Restores into a second user, so the restored Jahrgang keeps the source kundennummer
        // instead of taking the restoring user's.
        var (client, _) = await LicensedUserAsync(_factory);
        var response = await CombinedRestoreAsync(client, Zip(("daten/benutzer.realm", Encoding.UTF8.GetBytes(konto))));
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var (schueler, jahrgaenge) = await ContentAsync(client);
        Assert.Equal(["Realm"], schueler);
        Assert.Equal(kundennummer, (string)jahrgaenge[0]["kundennummer"]!);
    }

    [Theory]
    [InlineData("SL", 0)]
    [InlineData("HE", 1)] // Hessen seeds a competence grid from the restored report set
    public async Task LegacyXmlBackupIsRestoredWithItsCustomerNumberActiveYearAndTextSnippets(string bundesland, int raster)
    {
        var (client, kundennummer) = await LicensedUserAsync(_factory);
        var jahrgang = await AddJahrgangAsync(client, kundennummer, "Legacy", bundesland);
        // The export is a zip encrypted with Key that holds Jahrgang.xml, .fxml and .sxml, which
        // are reused below under another name.
        var export = await client.PostAsJsonAsync("/api/Export/exportToLocal", new { name = "Lehrer", vorname = "Max", passwort = Key, idJahrgang = jahrgang });
        Assert.True(export.IsSuccessStatusCode, await export.Content.ReadAsStringAsync());
        var fzt = Unzip(await export.Content.ReadAsByteArrayAsync());

        // The legacy archive brings its own kundennummer, which needs its own licence row in the
        // same Bundesland.
        var legacyKundennummer = "K" + Guid.NewGuid().ToString("N")[..8];
        _factory.AddToDatabase(new Schullizenz(new XmlSchullizenz { Kundennummer = legacyKundennummer, BundeslandShortCut = bundesland }));
        // latest.txt names the Klasse3a files as the active set, Properties.xml supplies the
        // kundennummer, and the Textbausteine folder supplies a snippet.
        var legacy = Zip(
            ("Klasse3a.xml", fzt["Jahrgang.xml"]), ("Klasse3a.fxml", fzt["Jahrgang.fxml"]), ("Klasse3a.sxml", fzt["Jahrgang.sxml"]),
            ("latest.txt", Encoding.UTF8.GetBytes("Klasse3a\n")),
            ("Properties.xml", Encoding.UTF8.GetBytes($"<Properties><Kundennummer>{legacyKundennummer}</Kundennummer></Properties>")),
            ("Textbausteine/Textbausteine-bemerkung.txt", Encoding.UTF8.GetBytes("Gut gemacht")));

        // A wrong password fails after the old data was cleared: the transaction brings it back.
        Assert.Equal(HttpStatusCode.BadRequest, (await CombinedRestoreAsync(client, legacy, "Falsch-456")).StatusCode);
        // The single Jahrgang still has the user's own kundennummer, not the legacy one.
        Assert.Equal(kundennummer, (string)(await ContentAsync(client)).Jahrgaenge.Single()["kundennummer"]!);

        var response = await CombinedRestoreAsync(client, legacy);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());

        var (schueler, jahrgaenge) = await ContentAsync(client);
        Assert.Equal(["Legacy"], schueler);
        Assert.Equal(legacyKundennummer, (string)jahrgaenge.Single()["kundennummer"]!);
        // A fresh user backup is the way these tests read the Benutzers and BenutzerKPRasters
        // rows.
        var benutzer = JObject.Parse(Encoding.UTF8.GetString(Unzip(await client.GetByteArrayAsync("/api/Backup/createUserBackup"))["benutzer.json"]));
        Assert.Equal(legacyKundennummer, (string)benutzer["Benutzers"]![0]!["Kundennummer"]!);
        // The restored Jahrgang becomes the active one.
        Assert.Equal((string)jahrgaenge[0]["id"]!, (string)benutzer["Benutzers"]![0]!["ActiveJahrgangId"]!);
        Assert.Equal(raster, benutzer["BenutzerKPRasters"]!.Count());
        Assert.Contains("Gut gemacht", await client.GetStringAsync("/api/Textbaustein/getAll"));
    }
}

/// <summary>moto_server on a free localhost port with one bucket, and the server storing auto-backups there.</summary>
public class S3BackupServer : IDisposable
{
    /// <summary>
    /// The S3 emulator process, killed together with its child processes in Dispose.
    /// </summary>
    private readonly Process _moto;
    /// <summary>
    /// Disposed last in Dispose, after the server and emulator have stopped.
    /// </summary>
    private readonly StubServicesProcess _stubs = new();
    public ServerFactory Factory { get; }

    public S3BackupServer()
    {
        // Port 0 makes the OS pick a free port; the listener is stopped again so the emulator can
        // bind to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var endpoint = $"http://127.0.0.1:{port}";
        _moto = Process.Start(new ProcessStartInfo("moto_server", $"-H 127.0.0.1 -p {port}") { RedirectStandardOutput = true, RedirectStandardError = true })!;
        // Both redirected streams are drained so that full pipe buffers cannot block the emulator.
        _moto.BeginOutputReadLine();
        _moto.BeginErrorReadLine();
        using var client = new HttpClient();
        // Creates the bucket with a PUT, retrying every 200 ms. EnsureSuccessStatusCode also
        // throws HttpRequestException, so error responses are retried too; after 150 retries,
        // about 30 s, the exception is no longer caught and the fixture fails.
        for (var i = 0; ; i++)
        {
            try
            {
                client.PutAsync(endpoint + "/sicherungen", null).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                break;
            }
            catch (HttpRequestException) when (i < 150)
            {
                Thread.Sleep(200);
            }
        }
        // The bucket name has to match the one created above; the cap of two sets what
        // UploadedAsync expects to find after three uploads.
        Factory = new(("AutoBackup__StorageProvider", "S3"), ("AutoBackup__MaxBackupCount", "2"), ("AutoBackup__S3Endpoint", endpoint),
            ("AutoBackup__S3BucketName", "sicherungen"), ("AutoBackup__S3AccessKey", "test"), ("AutoBackup__S3SecretKey", "test"));
    }

    public void Dispose()
    {
        // The server is disposed before the emulator is killed, so it does not keep using a bucket
        // that has gone away.
        Factory.Dispose();
        _moto.Kill(true);
        _moto.WaitForExit();
        _stubs.Dispose();
    }
}

public class S3BackupTests : IClassFixture<S3BackupServer>
{
    private readonly ServerFactory _factory;

    public S3BackupTests(S3BackupServer server) => _factory = server.Factory;

    [Fact]
    public async Task StagedBackupsAreUploadedRotatedListedAndRestoredFromTheBucket()
    {
        var (client, kundennummer) = await BackupTests.LicensedUserAsync(_factory);
        await BackupTests.AddJahrgangAsync(client, kundennummer, "Wolke");
        // Auto-backups are staged in one folder per user; Single holds because this fixture has
        // only this test's user.
        var staged = Directory.GetDirectories(Path.Combine(_factory.BasePath, "Autosicherungen")).Single();
        var listed = await UploadedAsync(client, staged);
        // These two make three uploads in all, counting the one from AddJahrgangAsync.
        for (var i = 0; i < 2; i++)
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/Backup/createAutoBackup")).StatusCode);

        // Three backups were uploaded; the bucket keeps the newest two, as the local folder does.
        listed = await UploadedAsync(client, staged);
        Assert.Equal(2, listed.Count);

        // With the staged copies deleted, the restore has to fetch the file from the bucket.
        Directory.Delete(staged, true);
        // listed[1] is the older of the two backups that were kept.
        var restore = BackupTests.WithPassword(HttpMethod.Get, $"/api/Backup/restore?filename={listed[1]}&throwsCryptographicException=true");
        var response = await client.SendAsync(restore);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        Assert.Equal(["Wolke"], (await BackupTests.ContentAsync(client)).Schueler);
    }

    /// <summary>Waits until the bucket lists exactly the staged files, newest first.</summary>
    private static async Task<List<string?>> UploadedAsync(HttpClient client, string staged)
    {
        // Descending ordinal order is newest first because the names start with a
        // yyyy-MM-dd_HH-mm-ss-fff timestamp.
        var local = Directory.GetFiles(staged, "*.zip").Select(Path.GetFileName).OrderDescending().ToList();
        List<string?> listed = [];
        // Uploads happen in the background, so the list is polled up to 100 times at 200 ms, about
        // 20 s. The assertion after the loop then reports any remaining difference.
        for (var i = 0; i < 100 && !listed.SequenceEqual(local); i++)
        {
            await Task.Delay(200);
            listed = (await BackupTests.BackupListAsync(client)).Select(b => (string?)b["filename"]).ToList();
        }
        Assert.Equal(local, listed);
        return listed;
    }
}
