/*
 * Exercises maintenance mode, news administration, instance statistics and the periodic upkeep
 * jobs through the HTTP API and the notifications hub. The server is configured with one admin
 * account, an emergency secret and one-second job periods. The admin client is signed in once in
 * the fixture and reused, while other callers are fresh clients or users signed in per test. The
 * maintenance state is shared by the whole fixture, so a test that activates it disables it again
 * in finally. Further classes start a server in minimal maintenance mode without a database, and a
 * web instance beside a separate desktop process to check that news flows from one to the other.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PriraRen.Server.ContentModel;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// A server with one maintenance/news admin, an emergency secret and every background job on a one-second period.
/// </summary>
public class AdminServer : IDisposable
{
    public const string AdminEmail = "admin@schule.test", Password = "Geheim-123", Secret = "notfall-geheim";

    /// <summary>
    /// Each pair is a configuration key and value in double-underscore section form. AdminUsers__0
    /// is the first admin entry, and the Jobs keys set each job's period to one second so tests can
    /// wait for job results within seconds.
    /// </summary>
    public ServerFactory Factory { get; } = new(("AdminUsers__0", AdminEmail), ("MaintenanceEmergencyDisableSecret", Secret),
        ("Jobs__MaintenanceModeActivationWorker", "00:00:01"), ("Jobs__DeleteUnactivatedAccountsAction", "00:00:01"),
        ("Jobs__ClearExpiredPendingEmailsAction", "00:00:01"), ("Jobs__SaveCurrentUsersHistoryAction", "00:00:01"),
        ("Jobs__SaveDailyActiveUsersHistory", "00:00:01"));

    public HttpClient Admin { get; }

    public AdminServer()
    {
        Factory.AddToDatabase(TestUsers.NewUser(AdminEmail, Password));
        // A constructor cannot await, so the sign-in is waited on synchronously; the admin row is
        // stored first because the sign-in needs it.
        Admin = Helpers.SignInAsync(Factory.CreateClient(), AdminEmail, Password).GetAwaiter().GetResult();
    }

    public void Dispose() => Factory.Dispose();
}

public static class Helpers
{
    public static async Task<HttpClient> SignInAsync(HttpClient client, string email, string password)
    {
        var login = await client.PostAsJsonAsync("/api/auth/signin", new { username = email, password });
        // The token from the sign-in answer becomes the client's default bearer header, so every
        // later request of this client is authenticated.
        client.DefaultRequestHeaders.Authorization = new("Bearer", (string)JObject.Parse(await login.Content.ReadAsStringAsync())["jwtToken"]!);
        return client;
    }

    public static async Task<JToken> JsonAsync(this HttpResponseMessage response) => JToken.Parse(await response.Content.ReadAsStringAsync());

    /// <summary>
    /// Checks the condition every 100 ms and fails once seconds × 10 rounds have passed. With the
    /// default of 10 the condition is tried up to 101 times, with about ten seconds of delays,
    /// before the assertion fails.
    /// </summary>
    public static async Task Eventually(Func<Task<bool>> condition, int seconds = 10)
    {
        for (var i = 0; !await condition(); i++)
        {
            Assert.True(i < seconds * 10, $"condition not met in {seconds} s");
            await Task.Delay(100);
        }
    }

    public static int FreePort()
    {
        // Starts at a random port from 6600 to 6699 and steps through the same hundred with
        // wraparound. The formula 6600 + (port − 6599) % 100 turns 6650 into 6651 and 6699 into
        // 6600. The loop has no limit and ends only when a port binds.
        for (var port = 6600 + Random.Shared.Next(100); ; port = 6600 + (port - 6599) % 100)
        {
            try
            {
                // A port counts as free if a loopback listener can start on it; the listener is
                // stopped at once so the caller can bind the port itself.
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return port;
            }
            catch (SocketException)
            {
            }
        }
    }

    /// <summary>
    /// The expected property names of the status answer, in order, used by both the normal and the
    /// minimal-mode tests.
    /// </summary>
    public static readonly string[] StatusNames = ["isEnabled", "phase", "message", "activateAtUtc"];
}

public class MaintenanceNewsTests : IClassFixture<AdminServer>
{
    private readonly AdminServer _s;

    public MaintenanceNewsTests(AdminServer server) => _s = server;

    /// <summary>
    /// Long polling through the test server's handler, since the in-memory host offers no real
    /// socket.
    /// </summary>
    private async Task<HubConnection> ConnectAsync()
    {
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(_s.Factory.Server.BaseAddress, "signalr_notifications"), o =>
            {
                o.HttpMessageHandlerFactory = _ => _s.Factory.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
            }).Build();
        await hub.StartAsync();
        return hub;
    }

    /// <summary>
    /// Registers the handler at once and returns a task for the first event of that name, so it
    /// must be called before the action that raises the event. TrySetResult ignores later events,
    /// and RunContinuationsAsynchronously keeps the awaiting test off the hub's callback thread.
    /// WaitAsync ends the task with a timeout after ten seconds.
    /// </summary>
    private static Task<JsonElement> Event(HubConnection hub, string name)
    {
        var received = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        hub.On<JsonElement>(name, status => received.TrySetResult(status));
        return received.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Uses a fresh client without sign-in, so only the secret header can authorize the call; a
    /// null secret sends no header at all.
    /// </summary>
    private Task<HttpResponseMessage> EmergencyDisable(string? secret)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/maintenance/emergency-disable");
        if (secret != null)
            request.Headers.Add("X-Maintenance-Secret", secret);
        return _s.Factory.CreateClient().SendAsync(request);
    }

    [Fact]
    public async Task DueScheduleIsActivatedByTheWorkerAndBlocksApiUntilEmergencyDisable()
    {
        var user = await _s.Factory.SignedInClientAsync();
        await using var hub = await ConnectAsync();
        var scheduled = Event(hub, "MaintenanceScheduled");
        var activated = Event(hub, "MaintenanceActivated");
        var disabled = Event(hub, "MaintenanceDisabled");
        try
        {
            // A one-second countdown lets the worker, which runs every second, activate
            // maintenance within the ten-second wait; the message is sent with spaces around it.
            var response = await _s.Admin.PostAsJsonAsync("/api/maintenance/schedule", new { countdownSeconds = 1, message = "  Update  " });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The scheduled event carries the message trimmed.
            Assert.Equal("Update", (await scheduled).GetProperty("message").GetString());
            // No request until the worker has announced the activation.
            Assert.Equal(2, (await activated).GetProperty("phase").GetInt32());

            // A signed-in ordinary user is now turned away with 503, Retry-After 300 and a JSON
            // body that names the code and phase.
            var blocked = await user.GetAsync("/api/Jahrgang/getAll");
            Assert.Equal(HttpStatusCode.ServiceUnavailable, blocked.StatusCode);
            Assert.Equal("300", blocked.Headers.GetValues("Retry-After").Single());
            var error = (JObject)await blocked.JsonAsync();
            Assert.Equal("maintenance_mode", (string)error["code"]!);
            Assert.Equal(2, (int)error["phase"]!);
            // The admin still gets through, and so do /api/info and the root path for the blocked
            // user.
            Assert.Equal(HttpStatusCode.OK, (await _s.Admin.GetAsync("/api/Jahrgang/getAll")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await user.GetAsync("/api/info")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await user.GetAsync("/")).StatusCode);

            var other = TestUsers.NewUser($"lehrer-{Guid.NewGuid():N}@schule.test", "Geheim-123");
            _s.Factory.AddToDatabase(other);
            var login = await _s.Factory.CreateClient().PostAsJsonAsync("/api/auth/signin", new { username = other.Email, password = "Geheim-123" });
            // A fresh sign-in by another user during maintenance answers with resultCode 2.
            Assert.Equal(2, (int)(await login.JsonAsync())["resultCode"]!);

            // Without the secret header emergency disable returns 401. With it, the disabled event
            // reports phase 0 and the user's request works again.
            Assert.Equal(HttpStatusCode.Unauthorized, (await EmergencyDisable(null)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await EmergencyDisable(AdminServer.Secret)).StatusCode);
            Assert.Equal(0, (await disabled).GetProperty("phase").GetInt32());
            Assert.Equal(HttpStatusCode.OK, (await user.GetAsync("/api/Jahrgang/getAll")).StatusCode);
        }
        finally
        {
            // Runs even when an assertion failed, so the shared server does not stay in
            // maintenance for the other tests; the answer is ignored.
            await EmergencyDisable(AdminServer.Secret);
        }
    }

    [Fact]
    public async Task AdminSchedulesAndDisables_OthersAreRefused()
    {
        var user = await _s.Factory.SignedInClientAsync();
        await using var hub = await ConnectAsync();
        var disabled = Event(hub, "MaintenanceDisabled");
        // isAdmin answers with the plain text true or false, depending on the signed-in account.
        Assert.Equal("true", await _s.Admin.GetStringAsync("/api/maintenance/isAdmin"));
        Assert.Equal("false", await user.GetStringAsync("/api/maintenance/isAdmin"));
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsJsonAsync("/api/maintenance/schedule", new { countdownSeconds = 60 })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("/api/maintenance/disable", null)).StatusCode);
        // A countdown of 0 is rejected with 400 even for the admin.
        Assert.Equal(HttpStatusCode.BadRequest, (await _s.Admin.PostAsJsonAsync("/api/maintenance/schedule", new { countdownSeconds = 0 })).StatusCode);

        // A 600-second countdown keeps the schedule in phase 1 for the rest of the test, and the
        // 300-character message is cut to 255.
        await _s.Admin.PostAsJsonAsync("/api/maintenance/schedule", new { countdownSeconds = 600, message = new string('x', 300) });
        var status = (JObject)await (await _s.Factory.CreateClient().GetAsync("/api/maintenance/status")).JsonAsync();
        // The status endpoint needs no sign-in and returns exactly the four properties, in this
        // order.
        Assert.Equal(Helpers.StatusNames, status.Properties().Select(p => p.Name));
        Assert.Equal(1, (int)status["phase"]!);
        Assert.Equal(255, ((string)status["message"]!).Length);

        Assert.Equal(HttpStatusCode.OK, (await _s.Admin.PostAsync("/api/maintenance/disable", null)).StatusCode);
        Assert.Equal(0, (await disabled).GetProperty("phase").GetInt32());
        // After disable, both the event and the status report phase 0.
        Assert.Equal(0, (int)(await (await _s.Factory.CreateClient().GetAsync("/api/maintenance/status")).JsonAsync())["phase"]!);
    }

    /// <summary>
    /// Reads the public list of published news for one platform, using a client that is not signed
    /// in.
    /// </summary>
    private async Task<JArray> Published(string platform) =>
        (JArray)await (await _s.Factory.CreateClient().GetAsync("/api/news/published?platform=" + platform)).JsonAsync();

    private static bool Lists(JArray items, int id) => items.Any(i => (int)i["id"]! == id);

    [Fact]
    public async Task AdminManagesNewsAndOnlyPublishedActiveItemsAreShown()
    {
        Assert.Equal("true", await _s.Admin.GetStringAsync("/api/news/isAdmin"));
        // New items start unpublished: the create call answers 201 with a Location ending in the
        // new id, and the public list does not show the item.
        var created = await _s.Admin.PostAsJsonAsync("/api/news", new { title = "Neu", content = "{\"type\":\"doc\"}", platform = "desktop" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var id = (int)(await created.JsonAsync())["id"]!;
        Assert.EndsWith($"/{id}", created.Headers.Location!.AbsolutePath);
        Assert.False(Lists(await Published("desktop"), id));

        var updated = await _s.Admin.PutAsJsonAsync($"/api/news/{id}", new { title = "Neu 2", content = "{\"type\":\"doc\",\"content\":[]}", platform = "desktop" });
        Assert.Equal("Neu 2", (string)(await updated.JsonAsync())["title"]!);
        // The update keeps the previous title in the history, which holds exactly one entry after
        // one update.
        var history = (JArray)(await (await _s.Admin.GetAsync($"/api/news/{id}/history")).JsonAsync())["history"]!;
        Assert.Equal("Neu", (string)history.Single()["title"]!);

        Assert.Equal(HttpStatusCode.OK, (await _s.Admin.PostAsync($"/api/news/{id}/publish", null)).StatusCode);
        Assert.True(Lists(await Published("desktop"), id));
        // Publishing is per platform, so an item for desktop is not listed for web.
        Assert.False(Lists(await Published("web"), id));
        await _s.Admin.PostAsync($"/api/news/{id}/unpublish", null);
        Assert.False(Lists(await Published("desktop"), id));
        await _s.Admin.PostAsync($"/api/news/{id}/publish", null);
        // Deactivating hides an item that is still published, while the admin's full list keeps
        // it.
        await _s.Admin.PostAsync($"/api/news/{id}/deactivate", null);
        Assert.False(Lists(await Published("desktop"), id));
        Assert.True(Lists((JArray)await (await _s.Admin.GetAsync("/api/news/all")).JsonAsync(), id));

        Assert.Equal(HttpStatusCode.OK, (await _s.Admin.DeleteAsync($"/api/news/{id}")).StatusCode);
        // After delete the item is gone for the admin too.
        Assert.Equal(HttpStatusCode.NotFound, (await _s.Admin.GetAsync($"/api/news/{id}")).StatusCode);
    }

    [Theory]
    [InlineData("GET", "/api/news/all")]
    [InlineData("POST", "/api/news")]
    [InlineData("DELETE", "/api/news/1")]
    public async Task NonAdminGets403OnNewsAdminRoutes(string method, string path)
    {
        var user = await _s.Factory.SignedInClientAsync();
        Assert.Equal("false", await user.GetStringAsync("/api/news/isAdmin"));
        var request = new HttpRequestMessage(new HttpMethod(method), path);
        if (method == "POST")
            request.Content = JsonContent.Create(new { title = "x", content = "", platform = "web" });
        Assert.Equal(HttpStatusCode.Forbidden, (await user.SendAsync(request)).StatusCode);
    }

    /// <summary>
    /// Each query runs in a new scope with its own context, so it reads the current rows instead of
    /// entities cached by an earlier query.
    /// </summary>
    private T Query<T>(Func<IApplicationDbContext, T> query)
    {
        using var scope = _s.Factory.Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<IApplicationDbContext>());
    }

    /// <summary>
    /// The statistics endpoints answer with a bare integer in the body.
    /// </summary>
    private async Task<int> Count(string action) =>
        int.Parse(await _s.Admin.GetStringAsync("/api/InstanceStatistics/" + action));

    [Fact]
    public async Task StatisticsCountUsersActivityAndTheJobsHistory()
    {
        // Statistics need a sign-in; without one the answer is 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _s.Factory.CreateClient().GetAsync("/api/InstanceStatistics/GetCountUsers")).StatusCode);
        var info = JObject.Parse(await _s.Factory.CreateClient().GetStringAsync("/api/info"));
        Assert.Equal((string)info["serverVersion"]!, await _s.Admin.GetStringAsync("/api/InstanceStatistics/GetVersion"));

        var idle = TestUsers.NewUser($"lehrer-{Guid.NewGuid():N}@schule.test", "Geheim-123", Guid.NewGuid().ToString("N"));
        // A last action an hour ago keeps the idle account out of the active count until it makes
        // a request.
        idle.LastAction = DateTimeOffset.Now.AddHours(-1);
        var withoutEmail = TestUsers.NewUser($"lehrer-{Guid.NewGuid():N}@schule.test", "Geheim-123");
        withoutEmail.Email = null;
        _s.Factory.AddToDatabase(idle, withoutEmail);
        // Accounts without customer number or e-mail are not counted.
        Assert.Equal(Query(db => db.Benutzers.Where(b => b.Kundennummer != null).Select(b => b.Kundennummer).Distinct().Count()), await Count("GetCountKundennummer"));
        Assert.Equal(Query(db => db.Benutzers.Count(b => b.Email != null)), await Count("GetCountUsers"));

        var activeBefore = await Count("GetCountActiveUsers");
        var client = await Helpers.SignInAsync(_s.Factory.CreateClient(), idle.Email!, "Geheim-123");
        await client.GetAsync("/api/Jahrgang/getAll");
        // Signing in and making one request moves the idle account into the active count.
        Assert.Equal(activeBefore + 1, await Count("GetCountActiveUsers"));

        foreach (var history in new[] { "GetActivityHistory", "GetActiveUsersHistory" })
        {
            // The history jobs run every second, so both lists fill within the wait; a from bound
            // one hour in the future then returns no entries.
            await Helpers.Eventually(async () => (await _s.Admin.GetFromJsonAsync<JsonElement>($"/api/InstanceStatistics/{history}")).GetArrayLength() > 0);
            // The round-trip format includes the offset sign, and a plus sign in a query string
            // would be read as a space, hence the escaping.
            var from = Uri.EscapeDataString(DateTimeOffset.Now.AddHours(1).ToString("o"));
            Assert.Equal(0, (await _s.Admin.GetFromJsonAsync<JsonElement>($"/api/InstanceStatistics/{history}?from={from}")).GetArrayLength());
        }
    }

    /// <summary>
    /// Creates an account with the given activation state, legacy flag and age in days. A pending
    /// e-mail change expires pendingMinutes from now, so a negative value makes it already expired.
    /// </summary>
    private Benutzer Account(bool activated, bool legacy = false, int ageDays = 0, int? pendingMinutes = null)
    {
        var user = TestUsers.NewUser($"konto-{Guid.NewGuid():N}@schule.test", "Geheim-123");
        user.AccountActivated = activated;
        user.IsLegacyAccount = legacy;
        if (pendingMinutes != null)
        {
            user.PendingEmail = $"neu-{Guid.NewGuid():N}@schule.test";
            user.PendingEmailExpiresAt = DateTime.UtcNow.AddMinutes(pendingMinutes.Value);
        }
        _s.Factory.AddToDatabase(user);
        // Created is stamped on insert, so the age is set by a second save.
        using var scope = _s.Factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        db.Benutzers.First(b => b.Id == user.Id).Created = DateTimeOffset.Now.AddDays(-ageDays);
        db.SaveChanges();
        return user;
    }

    [Fact]
    public async Task UpkeepJobsRemoveStaleUnactivatedAccountsAndExpiredEmailChanges()
    {
        var stale = Account(activated: false, ageDays: 8);
        // The accounts kept are a six-day-old unactivated one, an eight-day-old legacy one and an
        // eight-day-old activated one. Only the eight-day-old, unactivated, non-legacy account is
        // expected to go.
        var kept = new[] { Account(activated: false, ageDays: 6), Account(activated: false, legacy: true, ageDays: 8), Account(activated: true, ageDays: 8) };
        var expired = Account(activated: true, pendingMinutes: -1);
        var pending = Account(activated: true, pendingMinutes: 60);

        // Waits for the one-second jobs until the stale account is gone and the expired change is
        // cleared.
        await Helpers.Eventually(() => Task.FromResult(Query(db => !db.Benutzers.Any(b => b.Id == stale.Id)
            && db.Benutzers.AsNoTracking().First(b => b.Id == expired.Id).PendingEmail == null)));
        Assert.All(kept, k => Assert.True(Query(db => db.Benutzers.Any(b => b.Id == k.Id))));
        // Clearing an expired change removes both the pending address and its expiry, while an
        // unexpired change stays as it was.
        Assert.Null(Query(db => db.Benutzers.First(b => b.Id == expired.Id).PendingEmailExpiresAt));
        Assert.Equal(pending.PendingEmail, Query(db => db.Benutzers.First(b => b.Id == pending.Id).PendingEmail));
    }
}

public class MinimalModeServer : IDisposable
{
    /// <summary>
    /// Sets minimal maintenance mode for the server's whole lifetime.
    /// </summary>
    public ServerFactory Factory { get; } = new(("FZE_MAINTENANCE_MINIMAL_MODE", "true"));
    public void Dispose() => Factory.Dispose();
}

public class MinimalMaintenanceModeTests : IClassFixture<MinimalModeServer>
{
    private readonly MinimalModeServer _s;

    public MinimalMaintenanceModeTests(MinimalModeServer server) => _s = server;

    /// <summary>
    /// Every case is answered without a database. The status reports phase 2, the admin actions
    /// answer 409 and the health check stays Healthy. API paths get 503 even with an HTML Accept
    /// header, while other paths get 503 JSON or an HTML page depending on Accept.
    /// </summary>
    [Theory]
    [InlineData("GET", "/api/maintenance/status", "", 200, "\"phase\":2,\"message\":\"Wartungen in Arbeit")]
    [InlineData("GET", "/api/maintenance/isAdmin", "", 200, "false")]
    [InlineData("POST", "/api/maintenance/schedule", "", 409, "\"message\":")]
    [InlineData("POST", "/api/maintenance/disable", "", 409, "\"message\":")]
    [InlineData("POST", "/api/maintenance/emergency-disable", "", 409, "\"message\":")]
    [InlineData("GET", "/hc", "", 200, "Healthy")]
    [InlineData("GET", "/api/Jahrgang/getAll", "text/html", 503, "\"code\":\"maintenance_mode\"")]
    [InlineData("GET", "/schueler", "application/json", 503, "\"code\":\"maintenance_mode\"")]
    [InlineData("GET", "/schueler", "text/html", 200, "Wartungsmodus aktiv")]
    public async Task MinimalModeAnswersWithoutDatabase(string method, string path, string accept, int status, string expected)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), path);
        if (accept != "")
            request.Headers.Add("Accept", accept);
        var response = await _s.Factory.CreateClient().SendAsync(request);
        Assert.Equal(status, (int)response.StatusCode);
        Assert.Contains(expected, await response.Content.ReadAsStringAsync());
        // Retry-After is checked only on the API path.
        if (path.StartsWith("/api/Jahrgang"))
            Assert.Equal("300", response.Headers.GetValues("Retry-After").Single());
        // No request may create the database file under the base path.
        Assert.False(File.Exists(Path.Combine(_s.Factory.BasePath, "Daten", "priraren.db")));
    }

    [Fact]
    public async Task MinimalModeStatusHasTheNormalModesPropertyNames()
    {
        var status = JObject.Parse(await _s.Factory.CreateClient().GetStringAsync("/api/maintenance/status"));
        // The minimal-mode status uses the same property names, in the same order, as the normal
        // status.
        Assert.Equal(Helpers.StatusNames, status.Properties().Select(p => p.Name));
    }
}

public class NewsWebApiTests
{
    [Fact]
    public async Task DesktopWithUseNewsWebApiShowsTheWebInstancesDesktopNews()
    {
        // The web instance listens on a real port because the desktop process, started separately,
        // has to reach it over HTTP.
        var webPort = Helpers.FreePort();
        using var web = new ServerFactory(("AdminUsers__0", AdminServer.AdminEmail));
        web.UseKestrel(webPort);
        web.StartServer();
        web.AddToDatabase(TestUsers.NewUser(AdminServer.AdminEmail, AdminServer.Password));
        var admin = await Helpers.SignInAsync(web.CreateClient(), AdminServer.AdminEmail, AdminServer.Password);
        var created = await admin.PostAsJsonAsync("/api/news", new { title = "Aus dem Web", content = "", platform = "desktop" });
        await admin.PostAsync($"/api/news/{(int)(await created.JsonAsync())["id"]!}/publish", null);

        var desktopPort = Helpers.FreePort();
        // The desktop instance runs the built server assembly from the repository's Debug output
        // and gets its own temporary base path.
        var folder = Path.Combine(StubServicesProcess.RepositoryRoot, "PriraRen.Server/bin/Debug/net10.0");
        var start = new ProcessStartInfo("dotnet", $"PriraRen.Server.dll --serverport {desktopPort}") { WorkingDirectory = folder };
        start.Environment["FzConfig__BasePath"] = Path.Combine(Path.GetTempPath(), "priraren-test-" + Guid.NewGuid().ToString("N"));
        // With UseNewsWebApi set, the desktop instance reads news from the web instance's news
        // API.
        start.Environment["FzConfig__UseNewsWebApi"] = "true";
        start.Environment["FzConfig__PriraRenWebNewsApi"] = $"http://localhost:{webPort}/api/news/";
        using var desktop = Process.Start(start)!;
        try
        {
            using var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{desktopPort}") };
            // Waits up to 60 s; connection errors while the process is still starting count as not
            // ready.
            await Helpers.Eventually(async () =>
            {
                try { return (await client.GetAsync("/hc")).IsSuccessStatusCode; }
                catch (HttpRequestException) { return false; }
            }, 60);
            // The desktop lists the web instance's desktop item, but not under the web platform.
            Assert.Contains("Aus dem Web", await client.GetStringAsync("/api/news/published?platform=desktop"));
            Assert.DoesNotContain("Aus dem Web", await client.GetStringAsync("/api/news/published?platform=web"));
        }
        finally
        {
            // Kill(true) ends the whole process tree, and WaitForExit blocks until it is gone,
            // even when an assertion failed.
            desktop.Kill(true);
            desktop.WaitForExit();
        }
    }
}
