/*
 * Runs the server in-process through ServerFactory and checks its startup behaviour over HTTP:
 * public endpoints, the SQLite file, id generation, client error logging and authentication. Most
 * tests share one server through the DesktopServer class fixture. The two environment tests build
 * and dispose their own factory, so their settings never reach the shared server.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// Class fixture that xUnit creates once for StartupTests. Its single client is made in the
/// constructor, and disposing the factory ends the server.
/// </summary>
public class DesktopServer : IDisposable
{
    public ServerFactory Factory { get; } = new();
    public HttpClient Client { get; }
    public DesktopServer() => Client = Factory.CreateClient();
    public void Dispose() => Factory.Dispose();
}

public class StartupTests : IClassFixture<DesktopServer>
{
    private readonly DesktopServer _server;

    public StartupTests(DesktopServer server) => _server = server;

    /// <summary>
    /// Each row is a GET that must answer 200 with the expected text somewhere in the body, so a
    /// JSON payload passes as long as it contains the fragment.
    /// </summary>
    [Theory]
    [InlineData("/hc", "Healthy")]
    [InlineData("/api/info", "\"serverVersion\":")]
    [InlineData("/api/info/isElectronActive", "false")]
    [InlineData("/api/version/isDbVersionCompatible", "true")]
    [InlineData("/api/update/getServerVersion", "1.0.0.0")]
    [InlineData("/", "Client ist nicht installiert")]
    public async Task DesktopServerAnswers(string path, string expected)
    {
        var response = await _server.Client.GetAsync(path);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(expected, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SqliteDatabaseIsCreatedInTheDataFolder()
    {
        // GetStringAsync returns the raw body, so the path must come back as plain text, not as a
        // JSON-quoted string, to equal the combined path.
        var dataPath = await _server.Client.GetStringAsync("/api/system/getDataPath");
        Assert.Equal(Path.Combine(_server.Factory.BasePath, "Daten"), dataPath);
        Assert.True(File.Exists(Path.Combine(dataPath, "priraren.db")));
    }

    [Fact]
    public async Task IdsComeAsHundredNewGuids()
    {
        // Guid.Parse throws on any entry that is not a GUID, so a malformed id fails the test
        // before the count is checked.
        var ids = JArray.Parse(await _server.Client.GetStringAsync("/api/id/get")).Select(i => Guid.Parse((string)i!)).ToList();
        Assert.Equal(100, ids.Distinct().Count());
    }

    [Fact]
    public async Task ClientErrorIsLogged()
    {
        // A fresh GUID as the message makes the logged line identifiable among entries that other
        // tests write to the same log.
        var marker = Guid.NewGuid().ToString();
        var response = await _server.Client.PostAsync("/api/error/send",
            new StringContent($"{{\"message\":\"{marker}\",\"stack\":\"at x\"}}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var log = Path.Combine(_server.Factory.BasePath, "Logs", "priraren.log");
        // FileShare.ReadWrite lets the file open even while the server's logger still holds it
        // open for writing.
        using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        Assert.Contains(marker, reader.ReadToEnd());
    }

    [Fact]
    public async Task OpenExternalUrlWithoutUrlIsRefused()
    {
        var response = await _server.Client.PostAsync("/api/system/openExternalUrl", null);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task ProtectedEndpointWithoutTokenAnswers401()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client.GetAsync("/api/Jahrgang/getAll")).StatusCode);
        var request = new HttpRequestMessage(HttpMethod.Get, "/api/Jahrgang/getAll");
        request.Headers.Authorization = new("Bearer", "not.a.token");
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Client.SendAsync(request)).StatusCode);
    }

    [Fact]
    public async Task DevelopmentModeStartsWithScopeValidation()
    {
        // The default ASP.NET Core host validates service scopes in Development, so a scoped
        // service resolved from the root provider makes the host fail to start here.
        using var factory = new ServerFactory(("ASPNETCORE_ENVIRONMENT", "Development"));
        Assert.Equal("true", await factory.CreateClient().GetStringAsync("/api/version/isDbVersionCompatible"));
    }

    [Fact]
    public async Task DockerModeMigratesThePostgresDatabase()
    {
        var server = Environment.GetEnvironmentVariable("PRIRAREN_TEST_PG") ?? "Host=localhost;Username=priraren;Password=priraren";
        // Format "N" gives 32 hex digits without hyphens, so every run gets its own database name
        // on the same server.
        var connection = $"{server};Database=priraren_test_{Guid.NewGuid():N}";
        using (var factory = new ServerFactory(("ASPNETCORE_ENVIRONMENT", "Docker"), ("DbConnectionString", connection)))
        {
            var client = factory.CreateClient();
            Assert.Equal("true", await client.GetStringAsync("/api/version/isDbVersionCompatible"));
            Assert.Equal("Healthy", await client.GetStringAsync("/hc"));
        }
        // The factory is disposed first. PgContext then reads this static connection string, which
        // must therefore name the same database the server migrated.
        Config.FzConfig.DbConnectionString = connection;
        using var context = new PgsqlMigrations.PgContext();
        Assert.Empty(Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetPendingMigrations(context.Database));
        context.Database.EnsureDeleted();
    }
}
