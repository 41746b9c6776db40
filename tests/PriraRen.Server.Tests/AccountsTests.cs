/*
 * Integration tests for the desktop server's account endpoints, run against one shared test host
 * that also serves the recovery-service and statistics endpoints. They cover registration, address
 * activation, sign-in result codes, refresh tokens, password change, profile and e-mail change,
 * deleting an account and password recovery. The helpers open SignalR hubs over long polling
 * through the in-memory handler, buffer hub events in channels, poll with Eventually, and read the
 * mails that the recovery endpoints write as files under Stubs.DataPath. A usual test first
 * creates a user, either through registration and activation or directly in the database, then
 * signs in for a JWT and calls endpoints with a bearer client.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PriraRen.Server.ContentModel;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// The desktop server with the stand-ins of the recovery service and the statistics host.
/// </summary>
public sealed class AccountsServer : StubbedServer
{
}

/// <summary>
/// IClassFixture gives every test in this class the same server and database, so each test works
/// with fresh addresses from NeueEmail and never relies on rows left by another test.
/// </summary>
public class AccountsTests : IClassFixture<AccountsServer>
{
    private const string Passwort = "Alt-Geheim1";
    private readonly AccountsServer _server;
    /// <summary>
    /// This client never carries an Authorization header; it is used for anonymous calls and for
    /// sign-in. ClientWith builds the authenticated clients.
    /// </summary>
    private readonly HttpClient _client;

    public AccountsTests(AccountsServer server)
    {
        _server = server;
        _client = server.Factory.CreateClient();
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, so every address is unique and contains
    /// no characters that would break the "*-{email}.txt" file pattern in MailAsync.
    /// </summary>
    private static string NeueEmail() => $"lehrer-{Guid.NewGuid():N}@schule.test";
    /// <summary>
    /// The register, changeRegisterEmail, recover and registerrecovery endpoints take user names
    /// and passwords Base64-encoded from UTF-8 text.
    /// </summary>
    private static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    /// <summary>
    /// Long polling runs over plain HTTP requests that the test server's own handler can carry.
    /// StartAsync is awaited before the hub is returned because ConnectionId, which the tests send
    /// to the server, is only set once the connection is up.
    /// </summary>
    private async Task<HubConnection> HubAsync(string path)
    {
        var hub = new HubConnectionBuilder().WithUrl(new Uri(_server.Factory.Server.BaseAddress, path), o =>
        {
            o.Transports = HttpTransportType.LongPolling;
            o.HttpMessageHandlerFactory = _ => _server.Factory.Server.CreateHandler();
        }).Build();
        await hub.StartAsync();
        return hub;
    }

    /// <summary>
    /// The handler is registered before any request is sent that could raise the event, and the
    /// unbounded channel buffers every call, so no event is lost between reads. TryWrite on an
    /// unbounded channel only fails after the writer has been completed, which never happens here.
    /// </summary>
    private static ChannelReader<(string Message, bool Ok)> Events(HubConnection hub, string name)
    {
        var events = Channel.CreateUnbounded<(string, bool)>();
        hub.On<string, bool>(name, (message, ok) => events.Writer.TryWrite((message, ok)));
        return events.Reader;
    }

    /// <summary>
    /// WaitAsync turns an event that has not arrived within 20 s into a TimeoutException, so a test
    /// fails instead of hanging.
    /// </summary>
    private static Task<(string Message, bool Ok)> Next(ChannelReader<(string Message, bool Ok)> events) =>
        events.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(20));

    /// <summary>
    /// This subscribes immediately and waits for only the first event of that name, so it must be
    /// called before the request that raises the event, as RegisterAndActivateAsync does before
    /// posting to register.
    /// </summary>
    private static Task<(string Message, bool Ok)> Event(HubConnection hub, string name) => Next(Events(hub, name));

    /// <summary>
    /// Confirms the address at the stand-in and asks the server for the signature at once. The recovery service's
    /// own polling may complete at the same moment; its completion is given settle ms, so that no late save of the
    /// account overwrites what the test does next, and no failure message may come meanwhile.
    /// </summary>
    private async Task ActivateAsync(ChannelReader<(string Message, bool Ok)> completions, string email, HttpClient client, string waitUrl, int settle = 1000)
    {
        await ClickActivationLinkAsync(email);
        (await client.GetAsync(waitUrl)).EnsureSuccessStatusCode();
        // The first completion must carry an empty message and true. After the settle pause, every
        // further completion that was buffered is drained and must also be Ok.
        Assert.Equal(("", true), await Next(completions));
        await Task.Delay(settle);
        while (completions.TryRead(out var late)) Assert.True(late.Ok, late.Message);
    }

    /// <summary>
    /// The probe runs up to 101 times, at i = 0 to 100, with 100 ms between tries, which gives
    /// about 10 s plus the probes' own time. The first non-null value is returned; after that many
    /// tries a TimeoutException is thrown.
    /// </summary>
    private static async Task<T> Eventually<T>(Func<Task<T?>> probe)
    {
        for (var i = 0; ; i++)
        {
            if (await probe() is { } value) return value;
            if (i == 100) throw new TimeoutException();
            await Task.Delay(100);
        }
    }

    /// <summary>The newest mail the recovery stand-in wrote to this address, once it wrote count of this kind.</summary>
    private Task<string> MailAsync(string email, string containing, int count = 1) => Eventually(() => Task.FromResult(
        Directory.GetFiles(Path.Combine(_server.Stubs.DataPath, "recovery", "mails"), $"*-{email}.txt")
            .OrderDescending().Select(File.ReadAllText).Where(m => m.Contains(containing)).ToList() is var mails && mails.Count >= count ? mails[0] : null));

    /// <summary>
    /// count is how many activation mails to this address must exist before the newest one is used.
    /// The link runs from "http" to the end of the mail, and Trim removes the trailing newline. A
    /// plain HttpClient is used because the link points at the host the recovery endpoint saw in
    /// its own request, not at the in-memory server.
    /// </summary>
    private async Task ClickActivationLinkAsync(string email, int count = 1)
    {
        var mail = await MailAsync(email, "/recovery/activate", count);
        using var browser = new HttpClient();
        (await browser.GetAsync(mail[mail.IndexOf("http")..].Trim())).EnsureSuccessStatusCode();
    }

    /// <summary>Confirms the address at the stand-in and waits until the signed-in user's recovery is complete.</summary>
    private async Task<JObject> ConfirmAsync(HttpClient client, string email, int count = 1)
    {
        await ClickActivationLinkAsync(email, count);
        // The answer of this wait call is not checked. Success is judged only by polling
        // getrecoveryinfo until the state is RecoveryRequestCompleted and pendingEmail is null.
        await client.GetAsync($"/api/passwordrecovery/waitforactivation?email={email}&connectionId=-");
        return await Eventually(async () => JObject.Parse(await client.GetStringAsync("/api/passwordrecovery/getrecoveryinfo")) is var info
            && (string)info["passwordRecoveryRegistrationState"]! == "RecoveryRequestCompleted" && info["pendingEmail"]!.Type == JTokenType.Null ? info : null);
    }

    /// <summary>
    /// The tests read resultCode from the answer: 0 after a successful sign-in, 1 for a wrong or
    /// replaced password, 5 before activation, 6 while another session is open and
    /// resetOtherSession is false, and 4 or 7 while an e-mail change is pending.
    /// </summary>
    private async Task<JObject> SignInAsync(string email, string password, bool resetOtherSession = false)
    {
        var response = await _client.PostAsJsonAsync("/api/auth/signin", new { username = email, password, resetOtherSession });
        response.EnsureSuccessStatusCode();
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Each JWT gets a client of its own, so the shared _client stays anonymous.
    /// </summary>
    private HttpClient ClientWith(string jwt)
    {
        var client = _server.Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new("Bearer", jwt);
        return client;
    }

    /// <summary>
    /// resetOtherSession is true so that a session opened earlier in the same test does not turn
    /// this sign-in into result 6.
    /// </summary>
    private async Task<HttpClient> SignedInAsync(string email, string password = Passwort) =>
        ClientWith((string)(await SignInAsync(email, password, true))["jwtToken"]!);

    /// <summary>Registers through api/auth/register and confirms the address at the stand-in; answers the user id.</summary>
    private async Task<string> RegisterAndActivateAsync(string email)
    {
        await using var hub = await HubAsync("/signalr_passwordrecovery");
        // Both subscriptions are made before the register request is posted, so neither
        // RecoveryRequestRegistered nor RecoveryRequestCompleted can arrive unseen.
        var registered = Event(hub, "RecoveryRequestRegistered");
        var completed = Events(hub, "RecoveryRequestCompleted");
        var response = await _client.PostAsJsonAsync("/api/auth/register",
            new { username = B64(email), password = B64(Passwort), connectionId = hub.ConnectionId });
        var id = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["id"]!;
        Assert.True((await registered).Ok);
        // The link is opened a moment later, as a user reads the mail: the registration's polling loop has had its empty answer.
        await Task.Delay(2000);
        // That loop waits 5 s before it asks again.
        await ActivateAsync(completed, email, _client, $"/api/passwordrecovery/waitforactivationregister?id={id}&email={email}&connectionId={hub.ConnectionId}", 6000);
        return id;
    }

    private int Jahrgaenge(string userId)
    {
        using var scope = _server.Factory.Services.CreateScope();
        // The count runs in its own scope, which is disposed afterwards. IgnoreQueryFilters makes
        // it count rows that the context's global query filters would otherwise hide.
        return scope.ServiceProvider.GetRequiredService<IApplicationDbContext>().Jahrgaenge.IgnoreQueryFilters().Count(j => j.BesitzerId == Guid.Parse(userId));
    }

    private static async Task<string> CreateJahrgangAsync(HttpClient client)
    {
        var id = Guid.NewGuid().ToString();
        // contentString is itself a JSON string holding the year's name. "Klasse 3a" is later
        // looked for to show that the year can still be read.
        var scope = new JObject { ["jahrgaenge"] = new JArray(new JObject { ["id"] = id, ["contentString"] = "{\"name\":\"Klasse 3a\"}" }) };
        (await client.PutAsync("/api/jahrgang/update", new StringContent(scope.ToString(), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        return id;
    }

    [Fact]
    public async Task RegisterChangeAddressActivateAndSignIn()
    {
        // The account is registered under first and then moved to email before it is activated, so
        // the activation mail and all sign-ins go to the second address.
        var (first, email) = (NeueEmail(), NeueEmail());
        var response = await _client.PostAsJsonAsync("/api/auth/register", new { username = B64(first), password = B64(Passwort), connectionId = "" });
        var id = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["id"]!;
        response = await _client.PostAsJsonAsync("/api/auth/changeRegisterEmail", new { username = B64(email), password = B64(Passwort), userId = id, connectionId = "" });
        Assert.Equal(email, (string)JObject.Parse(await response.Content.ReadAsStringAsync())["benutzername"]!);

        var notActivated = await SignInAsync(email, Passwort);
        Assert.Equal(5, (int)notActivated["resultCode"]!);

        await ClickActivationLinkAsync(email);
        // Activation reaches the server only after a while, so sign-in is retried until the result
        // is no longer 5.
        await Eventually(async () => (int)(await SignInAsync(email, Passwort))["resultCode"]! == 5 ? null : "activated");

        response = await _client.PostAsJsonAsync("/api/auth/signin", new { username = email, password = Passwort, resetOtherSession = true });
        var login = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(0, (int)login["resultCode"]!);
        Assert.Equal("RecoveryRequestCompleted", (string)login["benutzer"]!["passwordRecoveryRegistrationState"]!);
        Assert.NotEmpty((string)login["jwtToken"]!);
        // The refresh token appears both in the body and in the single Set-Cookie header.
        Assert.Contains($"refreshToken={login["refreshToken"]}", response.Headers.GetValues("Set-Cookie").Single());

        // Convert.ToHexString gives upper-case hex of the address's SHA-256. The statistics log is
        // expected to contain this hash, which is the form in which the user reaches the
        // statistics endpoint.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(email)));
        await Eventually(() => Task.FromResult(File.ReadAllText(Path.Combine(_server.Stubs.DataPath, "stats.log")).Contains(hash) ? "logged" : null));
    }

    [Fact]
    public async Task SignInRefusesWrongPasswordAndSecondSessionAndEndsTheOldOne()
    {
        var email = NeueEmail();
        _server.Factory.AddToDatabase(TestUsers.NewUser(email, Passwort));
        Assert.Equal(1, (int)(await SignInAsync(email, "falsch"))["resultCode"]!);

        var first = await SignedInAsync(email);
        await using var hub = await HubAsync("/signalr_notifications");
        var otherSession = new TaskCompletionSource();
        hub.On("OtherSessionStarted", () => otherSession.TrySetResult());
        (await first.GetAsync($"/api/auth/registerConnectionId?connectionId={hub.ConnectionId}")).EnsureSuccessStatusCode();

        // Without resetOtherSession the second sign-in is refused with 6. With it the sign-in
        // succeeds, and the first session must receive OtherSessionStarted within 10 s.
        Assert.Equal(6, (int)(await SignInAsync(email, Passwort))["resultCode"]!);
        Assert.Equal(0, (int)(await SignInAsync(email, Passwort, resetOtherSession: true))["resultCode"]!);
        await otherSession.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Contains(email, await _client.GetStringAsync("/api/auth/availableUsers"));
    }

    /// <summary>
    /// A null email means a user is created with a fresh address, which must be reported as
    /// existing. Any other value is checked as it stands: an unknown valid address answers "false",
    /// and malformed ones answer 400 with the error text.
    /// </summary>
    [Theory]
    [InlineData(null, HttpStatusCode.OK, "true")]
    [InlineData("unbekannt@schule.test", HttpStatusCode.OK, "false")]
    [InlineData("a@b.", HttpStatusCode.BadRequest, "zu kurz")]
    [InlineData("kein-at.schule.test", HttpStatusCode.BadRequest, "ungültig")]
    public async Task CheckIfEmailExistsAnswersFromTheDatabase(string? email, HttpStatusCode status, string answer)
    {
        if (email == null)
            _server.Factory.AddToDatabase(TestUsers.NewUser(email = NeueEmail(), Passwort));
        // randomGuid differs on every request.
        var response = await _client.GetAsync($"/api/auth/checkIfEmailExists?email={email}&randomGuid={Guid.NewGuid()}");
        Assert.Equal(status, response.StatusCode);
        Assert.Contains(answer, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RefreshTokenIssuesNewJwtUntilLogout()
    {
        var email = NeueEmail();
        _server.Factory.AddToDatabase(TestUsers.NewUser(email, Passwort));
        var login = await SignInAsync(email, Passwort);
        var body = new { refreshToken = (string)login["refreshToken"]!, token = (string)login["jwtToken"]! };

        var refreshed = JObject.Parse(await (await _client.PostAsJsonAsync("/api/auth/refresh-token", body)).Content.ReadAsStringAsync());
        Assert.Equal(0, (int)refreshed["resultCode"]!);
        var client = ClientWith((string)refreshed["jwtToken"]!);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/passwordrecovery/getrecoveryinfo")).StatusCode);

        // An unknown refresh token is answered with 410. After logout the original refresh token
        // is also refused with 410.
        Assert.Equal((HttpStatusCode)410, (await _client.PostAsJsonAsync("/api/auth/refresh-token", body with { refreshToken = "unbekannt" })).StatusCode);
        (await client.PostAsync("/api/onclose/logout", null)).EnsureSuccessStatusCode();
        Assert.Equal((HttpStatusCode)410, (await _client.PostAsJsonAsync("/api/auth/refresh-token", body)).StatusCode);
    }

    [Fact]
    public async Task ChangePasswordReencryptsYearsAndRenewsTheRecoverySignature()
    {
        var email = NeueEmail();
        await RegisterAndActivateAsync(email);
        var client = await SignedInAsync(email);
        var jahrgang = await CreateJahrgangAsync(client);
        await using var hub = await HubAsync("/signalr_passwordrecovery");
        var signature = Event(hub, "PasswordChangeSignatureRequested");

        // A wrong old password is refused with 400.
        var wrong = await client.PutAsJsonAsync("/api/auth/changePassword", new { oldPassword = "falsch", newPassword = "Neu-Geheim2", connectionId = hub.ConnectionId });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        var result = JObject.Parse(await (await client.PutAsJsonAsync("/api/auth/changePassword",
            new { oldPassword = Passwort, newPassword = "Neu-Geheim2", connectionId = hub.ConnectionId })).Content.ReadAsStringAsync());
        Assert.True((bool)result["passwordChanged"]!);
        Assert.True((bool)result["recoveryRegistered"]!);
        // An empty message with true means the recovery signature was renewed for the new
        // password.
        Assert.Equal(("", true), await signature);

        // The year created under the old password must still be readable with the token returned
        // by the change.
        var year = await ClientWith((string)result["token"]!).GetStringAsync($"/api/jahrgang/getJahrgang?idJahrgang={jahrgang}");
        Assert.Contains("Klasse 3a", year);
        Assert.Equal(1, (int)(await SignInAsync(email, Passwort))["resultCode"]!);
        var login = await SignInAsync(email, "Neu-Geheim2", true);
        Assert.Equal(0, (int)login["resultCode"]!);

        // With the recovery service unreachable the client learns that the renewal failed.
        var failure = Event(hub, "PasswordChangeSignatureRequested");
        var servicesUrl = Environment.GetEnvironmentVariable("FzConfig__ServicesUrl");
        // The double underscore maps this variable to FzConfig:ServicesUrl in .NET configuration.
        // The test expects the server to read the value when the call is made, and with this
        // address it expects the renewal to fail. The finally block restores the old value even if
        // an assertion fails.
        Environment.SetEnvironmentVariable("FzConfig__ServicesUrl", "http://localhost:9/");
        try
        {
            (await ClientWith((string)login["jwtToken"]!).PutAsJsonAsync("/api/auth/changePassword",
                new { oldPassword = "Neu-Geheim2", newPassword = "Neu-Geheim3", connectionId = hub.ConnectionId })).EnsureSuccessStatusCode();
            Assert.False((await failure).Ok);
        }
        finally
        {
            Environment.SetEnvironmentVariable("FzConfig__ServicesUrl", servicesUrl);
        }
    }

    [Fact]
    public async Task ProfileAndEmailChange()
    {
        var (email, neu) = (NeueEmail(), NeueEmail());
        _server.Factory.AddToDatabase(TestUsers.NewUser(email, Passwort));
        var client = await SignedInAsync(email);
        (await client.PutAsJsonAsync("/api/benutzer/updateProfile", new { email, vorname = "Anna", name = "Muster", unterschrift = "A. M.", settings = "{}" })).EnsureSuccessStatusCode();
        (await client.PutAsJsonAsync("/api/benutzer/updateSettings", new { settings = "{\"theme\":\"dark\"}" })).EnsureSuccessStatusCode();
        var info = JObject.Parse(await client.GetStringAsync("/api/passwordrecovery/getrecoveryinfo"));
        Assert.Equal(("Anna", "Muster", "A. M.", "{\"theme\":\"dark\"}"),
            ((string)info["vorname"]!, (string)info["name"]!, (string)info["unterschrift"]!, (string)info["settings"]!));

        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("/api/benutzer/updateEmail", new { email = neu, currentPassword = "falsch" })).StatusCode);
        var pending = JObject.Parse(await (await client.PutAsJsonAsync("/api/benutzer/updateEmail", new { email = neu, currentPassword = Passwort })).Content.ReadAsStringAsync());
        Assert.Equal(neu, (string)pending["pendingEmail"]!);
        // While the change is pending, the old address gives 4 and the new one gives 7.
        Assert.Equal(4, (int)(await SignInAsync(email, Passwort))["resultCode"]!);
        Assert.Equal(7, (int)(await SignInAsync(neu, Passwort))["resultCode"]!);

        var account = new { username = email, password = Passwort };
        Assert.Equal("true", await (await _client.PostAsJsonAsync("/api/benutzer/cancelEmailChange", account)).Content.ReadAsStringAsync());
        // After a cancel there is nothing to resend, so the request is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.PostAsJsonAsync("/api/benutzer/resendEmailChangeConfirmation", account)).StatusCode);
        (await client.PutAsJsonAsync("/api/benutzer/updateEmail", new { email = neu, currentPassword = Passwort })).EnsureSuccessStatusCode();
        // Waiting for the second activation mail first means the resend below produces the third
        // one, which is the mail ConfirmAsync picks with a count of 3.
        await MailAsync(neu, "/recovery/activate", 2);
        (await _client.PostAsJsonAsync("/api/benutzer/resendEmailChangeConfirmation", account)).EnsureSuccessStatusCode();
        var info2 = await ConfirmAsync(client, neu, 3);
        Assert.Equal((neu, null), ((string)info2["benutzername"]!, (string?)info2["pendingEmail"]));
        Assert.Equal(0, (int)(await SignInAsync(neu, Passwort, true))["resultCode"]!);
    }

    [Fact]
    public async Task DeleteOwnAccountNeedsThePasswordAndRemovesItsData()
    {
        var email = NeueEmail();
        var user = TestUsers.NewUser(email, Passwort);
        _server.Factory.AddToDatabase(user);
        var client = await SignedInAsync(email);
        await CreateJahrgangAsync(client);

        (await client.DeleteAsync($"/api/benutzer/delete?idUser={user.Id}")).EnsureSuccessStatusCode();
        var wrong = new HttpRequestMessage(HttpMethod.Delete, "/api/benutzer/deleteOwn") { Content = JsonContent.Create(new { password = "falsch" }) };
        Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(wrong)).StatusCode);
        // A wrong password leaves the user's data in place.
        Assert.Equal(1, Jahrgaenge(user.Id.ToString()));

        var right = new HttpRequestMessage(HttpMethod.Delete, "/api/benutzer/deleteOwn") { Content = JsonContent.Create(new { password = Passwort }) };
        Assert.Equal("true", await (await client.SendAsync(right)).Content.ReadAsStringAsync());
        Assert.Equal(0, Jahrgaenge(user.Id.ToString()));
        // After the deletion, sign-in with the old credentials gives 1.
        Assert.Equal(1, (int)(await SignInAsync(email, Passwort))["resultCode"]!);
    }

    [Fact]
    public async Task RecoveryMailCarriesThePasswordToTheRegisteredAddress()
    {
        var (email, privat) = (NeueEmail(), NeueEmail());
        var id = await RegisterAndActivateAsync(email);
        var client = await SignedInAsync(email);
        Assert.Equal(email, (string)JObject.Parse(await _client.GetStringAsync($"/api/passwordrecovery/getrecoveryinforegister?id={id}"))["benutzername"]!);

        await using var hub = await HubAsync("/signalr_passwordrecovery");
        // registerrecovery takes Base64 JSON with the user's Guid, the hub connection, the account
        // password and the private address that the password mail should go to. A wrong password
        // is refused with 400.
        string Content(string password) => B64(new JObject { ["Guid"] = id, ["ConnectionId"] = hub.ConnectionId, ["Password"] = password, ["Email"] = privat }.ToString());
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.PostAsJsonAsync("/api/passwordrecovery/registerrecovery", new { content = Content("falsch") })).StatusCode);
        var completed = Events(hub, "RecoveryRequestCompleted");
        (await _client.PostAsJsonAsync("/api/passwordrecovery/registerrecovery", new { content = Content(Passwort) })).EnsureSuccessStatusCode();
        // The confirmation here goes to the private address, not to the account's own one.
        await ActivateAsync(completed, privat, client, $"/api/passwordrecovery/waitforactivation?email={privat}&connectionId={hub.ConnectionId}");
        Assert.Equal(privat, (string)JObject.Parse(await client.GetStringAsync("/api/passwordrecovery/getrecoveryinfo"))["passwordRecoveryEmail"]!);

        var requested = Event(hub, "PasswordRequested");
        async Task<string> Recover(string name) =>
            await (await _client.PostAsJsonAsync("/api/passwordrecovery/recover", new { benutzername = B64(name), connectionId = hub.ConnectionId })).Content.ReadAsStringAsync();
        // recover answers with the address the mail went to, and PasswordRequested must report
        // success.
        Assert.Equal(privat, await Recover(email));
        Assert.True((await requested).Ok);
        Assert.Contains("Ihr Passwort lautet: " + Passwort, await MailAsync(privat, "Ihr Passwort"));

        // An unknown user and a declined recovery each give their own error text instead of an
        // address.
        Assert.Equal("USER_NOT_FOUND_IN_DATABASE", await Recover(NeueEmail()));
        Assert.Equal("Revoked", (string)JObject.Parse(await client.GetStringAsync("/api/passwordrecovery/declinerecovery"))["passwordRecoveryRegistrationState"]!);
        Assert.Equal("PASSWORDRECOVERY_NOT_FINISHED", await Recover(email));
    }
}
