/*
 * Runs the real server the way the desktop shell starts it, through the ElectronHost program, and
 * checks what the server does in that mode: talking to the shell over a pipe, converting Realm
 * files it finds in the data folder, deleting accounts, shutting down on quit and reporting
 * startup failures. ShellRun starts one host process per data folder, parses JSON commands from
 * its standard output into a queue, and lets a test wait for a command by name or count rows in
 * the SQLite file directly. LegacyDesktop is a class fixture, so one process serves every test in
 * DesktopTests and those tests share its users and data, which some of them change. Tests that
 * need a process of their own create a separate ShellRun.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using PriraRen.Server.Auth;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// The real server process started by the ElectronHost stand-in as the desktop shell starts it
/// (--iselectronactive --serverport P --pipeid ID), in a fresh data folder holding the given files.
/// </summary>
public sealed class ShellRun : IDisposable
{
    /// <summary>
    /// The host process; the server runs as its child, which is why Dispose kills the whole process
    /// tree.
    /// </summary>
    private readonly Process _host;
    /// <summary>
    /// Commands that WaitFor has not yet consumed; Received keeps every command so tests can check
    /// them later.
    /// </summary>
    private readonly BlockingCollection<JObject> _pending = new();

    public ConcurrentQueue<JObject> Received { get; } = new();
    public string BasePath { get; } = Path.Combine(Path.GetTempPath(), "priraren-desktop-" + Guid.NewGuid().ToString("N"));
    public string DataPath => Path.Combine(BasePath, "Daten");
    public string PipeId { get; } = Guid.NewGuid().ToString("N");
    public HttpClient Client { get; }

    public ShellRun(params (string File, string Content)[] dataFiles)
    {
        Directory.CreateDirectory(DataPath);
        foreach (var (file, content) in dataFiles)
            File.WriteAllText(Path.Combine(DataPath, file), content);
        // Probes ports 7200 to 7299 in random order and takes the first one that can be bound on
        // loopback and released again.
        var port = Enumerable.Range(7200, 100).OrderBy(_ => Random.Shared.Next()).First(p =>
        {
            try { var l = new TcpListener(IPAddress.Loopback, p); l.Start(); l.Stop(); return true; }
            catch (SocketException) { return false; }
        });
        Client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };
        var root = StubServicesProcess.RepositoryRoot;
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var arg in new[] { Path.Combine(root, "stubs/ElectronHost/bin/Debug/net10.0/ElectronHost.dll"), "--pipeid", PipeId,
                     "--serverport", port.ToString(), "--server", Path.Combine(root, "PriraRen.Server/bin/Debug/net10.0/PriraRen.Server.dll") })
            start.ArgumentList.Add(arg);
        // Double underscores map to the configuration key FzConfig:BasePath, which points the
        // server at this run's folder.
        start.Environment["FzConfig__BasePath"] = BasePath;
        _host = Process.Start(start)!;
        _host.OutputDataReceived += (_, e) =>
        {
            // Only lines starting with {" are parsed as commands; all other output of the host and
            // server is ignored.
            if (e.Data?.StartsWith("{\"") != true) return;
            var command = JObject.Parse(e.Data);
            Received.Enqueue(command);
            _pending.Add(command);
        };
        _host.BeginOutputReadLine();
    }

    /// <summary>The next command of this name the shell receives.</summary>
    public JObject WaitFor(string command)
    {
        // Each wait for the next command lasts up to two minutes. Commands with other names are
        // taken out of the queue and dropped, so a later WaitFor for one of them will not find it.
        while (_pending.TryTake(out var received, TimeSpan.FromMinutes(2)))
            if ((string)received["command"]! == command)
                return received;
        throw new TimeoutException("Kein " + command);
    }

    /// <summary>
    /// Writes quit to the host's standard input; the quit test expects this to close the window and
    /// stop the server.
    /// </summary>
    public void Quit() => _host.StandardInput.WriteLine("quit");

    /// <summary>The shell ends after the server it started has ended.</summary>
    public bool Ended() => _host.WaitForExit(60_000);

    public async Task<JObject> SignInAsync(string username, string password = "Geheim-123")
    {
        var response = await Client.PostAsJsonAsync("api/auth/signin", new { username, password });
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    public long Count(string sql, params (string Name, object Value)[] parameters)
    {
        // Opened read-only and without pooling, so no connection stays open on the file that the
        // server writes and Dispose deletes.
        using var connection = new SqliteConnection($"Data Source={Path.Combine(DataPath, "priraren.db")};Mode=ReadOnly;Pooling=False");
        connection.Open();
        using var command = new SqliteCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.AddWithValue(name, value);
        // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
        return (long)command.ExecuteScalar()!;
    }

    public void Dispose()
    {
        // Kill(true) ends the host together with the server it started.
        if (!_host.HasExited)
            _host.Kill(true);
        _host.WaitForExit();
        Client.Dispose();
        // If a process that is still exiting holds the folder, it is left behind instead of
        // failing the test.
        try { Directory.Delete(BasePath, true); } catch (IOException) { }
    }
}

/// <summary>
/// A desktop server whose data folder held legacy Realm files at its first start: zentral.realm with three users and a
/// licence, and the user databases of "alt" (convertible) and "kaputt" (not convertible).
/// </summary>
public sealed class LegacyDesktop : IDisposable
{
    /// <summary>
    /// One hash is shared by every imported user, so each of them signs in with SignInAsync's
    /// default password.
    /// </summary>
    public static readonly string Hash = PasswordHelper.ComputePasswordHash("Geheim-123");
    public const string JahrgangId = "22222222-2222-2222-2222-222222222222";

    /// <summary>
    /// Builds the JSON written as zentral.realm. Each given name becomes a user whose user name
    /// adds the test domain to it and whose RealmFileName is the name itself, all under customer
    /// K-ALT. The same content holds one school licence and one report-head licence for that
    /// customer.
    /// </summary>
    public static string Zentral(params string[] names) => new JObject
    {
        ["BenutzerScope"] = new JObject
        {
            ["Benutzers"] = new JArray(names.Select(n => new JObject
            {
                ["Benutzername"] = n + "@schule.test", ["PasswortHash"] = Hash, ["Kundennummer"] = "K-ALT",
                ["IsLegacyAccount"] = true, ["HasConfirmedDisclaimer"] = true, ["RealmFileName"] = n,
            })),
        },
        ["LizenzScope"] = JObject.Parse("""
            {"Schullizenzen":[{"Kundennummer":"K-ALT","Bundesland":"SL","ContentVersion":3}],
             "Zeugniskopflizenzen":[{"Id":"11111111-1111-1111-1111-111111111111","SchullizenzKundennummer":"K-ALT","Schuljahr":2024,"Schulname":"Alte Schule","Zeugniskopf":"kopf"}]}
            """),
    }.ToString();

    /// <summary>
    /// Content for benutzeralt.realm. With $$$, only triple braces interpolate, so the JSON braces
    /// stay literal, and JahrgangId is inserted both as the year's id and as the user's active
    /// year. Its customer number K-NEU differs from K-ALT in zentral.realm, which lets the sign-in
    /// test see that the converted data wins.
    /// </summary>
    public const string BenutzerAlt = $$$"""
        {"BenutzerScope":{"Benutzers":[{"Kundennummer":"K-NEU","ActiveJahrgangId":"{{{JahrgangId}}}"}],
          "BenutzerKPRasters":[{"Id":"33333333-3333-3333-3333-333333333333","Kundennummer":"K-NEU","Klassenstufe":"3"}],
          "BenutzerTextbausteine":[{"Id":"44444444-4444-4444-4444-444444444444","Kundennummer":"K-NEU","Feld":"Lob","Inhalt":"Sehr gut"}]},
         "JahrgangScope":{"Jahrgaenge":[{"Id":"{{{JahrgangId}}}","Kundennummer":"K-NEU","Bundesland":"SL","ContentString":"{\"name\":\"3a\"}"}]}}
        """;

    public StubServicesProcess Stubs { get; } = new();
    public ShellRun Shell { get; }

    public LegacyDesktop()
    {
        // Three users: alt has a readable user file, kaputt has a file that is not JSON, and weg
        // has none, which makes it a plain account for the deletion test.
        Shell = new ShellRun(("zentral.realm", Zentral("alt", "kaputt", "weg")), ("benutzeralt.realm", BenutzerAlt),
            ("benutzerkaputt.realm", "realm-binaer"));
        // The fixture is ready only after the server has announced itself, so no test talks to it
        // earlier.
        Shell.WaitFor("server-ready");
    }

    public void Dispose()
    {
        Shell.Dispose();
        Stubs.Dispose();
    }
}

public class DesktopTests : IClassFixture<LegacyDesktop>
{
    private readonly LegacyDesktop _desktop;
    /// <summary>
    /// Every test here uses the one process shared through the fixture.
    /// </summary>
    private ShellRun Shell => _desktop.Shell;

    public DesktopTests(LegacyDesktop desktop) => _desktop = desktop;

    [Fact]
    public async Task ServerTalksToTheShellOverThePipeOfTheGivenId()
    {
        // The server's pipe appears as a file named after the pipe id given on the command line.
        Assert.True(File.Exists("/tmp/PriraRenHost" + Shell.PipeId));
        Assert.Equal("true", await Shell.Client.GetStringAsync("api/info/isElectronActive"));
        // Two heartbeats in a row show they keep arriving, not just once at start.
        Shell.WaitFor("heartbeat");
        Shell.WaitFor("heartbeat");
        // server-ready must have been sent exactly once over the whole life of the shared process.
        Assert.Single(Shell.Received, c => (string)c["command"]! == "server-ready");
    }

    [Fact]
    public async Task CheckWriteAccessWritesIntoTheAutoBackupFolder()
    {
        Assert.Equal("true", await Shell.Client.GetStringAsync("api/Backup/checkWriteAccess"));
        // The write probe must leave no file behind in the backup folder.
        Assert.Empty(Directory.GetFiles(Path.Combine(Shell.BasePath, "Autosicherungen")));
    }

    [Fact]
    public async Task DesktopDeletesTheSignedInAccountById()
    {
        var login = await Shell.SignInAsync("weg@schule.test");
        var id = (string)login["benutzer"]!["id"]!;
        var kaputt = (string)JArray.Parse(await Shell.Client.GetStringAsync("api/auth/availableUsers"))
            .Single(u => (string)u["benutzername"]! == "kaputt@schule.test")["id"]!;
        // Sends a delete for the given id, and adds the signed-in account's bearer token only when
        // signedIn is true.
        Task<HttpResponseMessage> Delete(string idUser, bool signedIn)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, "api/benutzer/delete?idUser=" + idUser);
            if (signedIn)
                request.Headers.Authorization = new("Bearer", (string)login["jwtToken"]!);
            return Shell.Client.SendAsync(request);
        }
        // Ids are upper-cased before comparison, because the Benutzer column holds them in that
        // form.
        long Accounts(string idUser) => Shell.Count("SELECT COUNT(*) FROM Benutzer WHERE Id = $id", ("$id", idUser.ToUpperInvariant()));

        Assert.Equal(HttpStatusCode.Unauthorized, (await Delete(id, false)).StatusCode);
        // A request made while signed in as weg to delete another account must remove neither
        // account, as the next line checks; its status code is not asserted.
        await Delete(kaputt, true);
        Assert.Equal((1L, 1L), (Accounts(id), Accounts(kaputt)));
        // Only the signed-in account deleting itself succeeds.
        Assert.Equal(HttpStatusCode.OK, (await Delete(id, true)).StatusCode);
        Assert.Equal(0, Accounts(id));
    }

    [Fact]
    public void LegacyUsersAndLicencesAreTakenOverAtTheFirstStart()
    {
        // After the import the central Realm file is gone; each user file is converted only later,
        // at that user's first sign-in.
        Assert.False(File.Exists(Path.Combine(Shell.DataPath, "zentral.realm")));
        // kaputt is imported as well, even though its user file can't be converted.
        Assert.Equal(2, Shell.Count("SELECT COUNT(*) FROM Benutzer WHERE Benutzername IN ('alt@schule.test', 'kaputt@schule.test')"));
        Assert.Equal(1, Shell.Count("SELECT COUNT(*) FROM Schullizenz WHERE Kundennummer = 'K-ALT' AND ContentVersion = 3"));
        Assert.Equal(1, Shell.Count("SELECT COUNT(*) FROM Zeugniskopflizenz WHERE SchullizenzKundennummer = 'K-ALT' AND Schulname = 'Alte Schule'"));
    }

    [Fact]
    public async Task FirstSignInConvertsTheUsersLegacyDatabase()
    {
        var login = await Shell.SignInAsync("alt@schule.test");
        Assert.Equal(0, (int)login["resultCode"]!);
        // The customer number comes from the converted user file, not from zentral.realm.
        Assert.Equal("K-NEU", (string)login["benutzer"]!["kundennummer"]!);
        Assert.True((bool)login["benutzer"]!["isConvertedToSqlite"]!);
        Assert.False(File.Exists(Path.Combine(Shell.DataPath, "benutzeralt.realm")));
        var owner = ("$id", (object)((string)login["benutzer"]!["id"]!).ToUpperInvariant());
        Assert.Equal(1, Shell.Count("SELECT COUNT(*) FROM BenutzerKPRaster WHERE BesitzerId = $id AND Klassenstufe = '3'", owner));
        Assert.Equal(1, Shell.Count("SELECT COUNT(*) FROM BenutzerTextbaustein WHERE BesitzerId = $id AND Feld = 'Lob'", owner));
        // The user's active year must point at the year converted from the file, and that year
        // must be owned by the same user.
        Assert.Equal(1, Shell.Count("SELECT COUNT(*) FROM JahrgangContainer j JOIN Benutzer b ON b.ActiveJahrgangId = j.Id WHERE j.BesitzerId = $id AND b.Id = $id", owner));
    }

    [Fact]
    public async Task SignInFailsWhenTheConverterRefusesTheUsersDatabase()
    {
        var response = await Shell.Client.PostAsJsonAsync("api/auth/signin", new { username = "kaputt@schule.test", password = "Geheim-123" });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The converter's refusal comes back as a bad request whose text names the failure, and
        // the user file stays in place.
        Assert.Contains("Fehler bei Migration der MongoDB - UnprocessableEntity", await response.Content.ReadAsStringAsync());
        Assert.True(File.Exists(Path.Combine(Shell.DataPath, "benutzerkaputt.realm")));
    }

    [Fact]
    public async Task QuitClosesTheWindowStopsTheServerAndClearsRefreshTokens()
    {
        // This test uses a process of its own, since quitting ends it; the shared fixture keeps
        // running.
        using var shell = new ShellRun(("zentral.realm", LegacyDesktop.Zentral("quit")));
        shell.WaitFor("server-ready");
        Assert.Equal(0, (int)(await shell.SignInAsync("quit@schule.test"))["resultCode"]!);
        // Signing in leaves one refresh token, and quitting must delete it before the server ends.
        Assert.Equal(1, shell.Count("SELECT COUNT(*) FROM RefreshToken"));
        shell.Quit();
        // The shell is told to close its window before the process ends.
        shell.WaitFor("close-browser-window");
        Assert.True(shell.Ended());
        Assert.Equal(0, shell.Count("SELECT COUNT(*) FROM RefreshToken"));
    }

    [Theory]
    [InlineData("priraren.db", "Fehler bei Initialisierung der Datenbank")]
    [InlineData("zentral.realm", "Fehler bei Konvertierung der Datenbank")]
    public void StartupFailureIsShownThroughTheShellAndStopsTheServer(string file, string message)
    {
        // Unreadable content under either file name makes startup fail: as the database it fails
        // initialisation, and as zentral.realm it fails conversion. The message reaches the shell
        // as an error box, the server stops, and the file is kept.
        using var shell = new ShellRun((file, "kein JSON und keine Datenbank"));
        Assert.StartsWith(message, (string)shell.WaitFor("show-error-box")["content"]!);
        Assert.True(shell.Ended());
        Assert.True(File.Exists(Path.Combine(shell.DataPath, file)));
    }
}
