/*
 * Drives school years through the HTTP API of a server that ServerFactory starts in-process,
 * signed in as a user. The tests cover creating a year with its first set, updating, listing,
 * finding and deleting it, adding and deleting pupils, carrying a year forward into a new set,
 * archiving and unlocking, and the report endpoints. Requests and answers are handled as loose
 * JSON. The helpers build the scope body the API takes, with the arrays jahrgaenge, zeugnissaetze,
 * schuelers and zeugnisse, where the content of each set, pupil and report travels as a JSON
 * string in contentString. All tests share one server through the class fixture, so each test
 * works only on the years and ids it created itself.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraRen.Server.ContentModel;
using Xunit;

namespace PriraRen.Server.Tests;

public class JahrgangServer : StubbedServer
{
    /// <summary>
    /// This is the only account configured as an admin; the archive test uses it to generate unlock
    /// tokens.
    /// </summary>
    public const string AdminEmail = "archiv-admin@schule.test";

    /// <summary>
    /// AdminUsers__0 maps to the first entry of the AdminUsers configuration list.
    /// </summary>
    public JahrgangServer() : base(("AdminUsers__0", AdminEmail)) { }
}

/// <summary>
/// School years, pupils, carrying forward, archive and reports, through the started server as a signed-in user.
/// </summary>
public class JahrgangTests : IClassFixture<JahrgangServer>
{
    /// <summary>
    /// The current UTC year, read once for the test class; sets made with it belong to the current
    /// school year.
    /// </summary>
    private static readonly int Jetzt = DateTime.UtcNow.Year;
    private readonly ServerFactory _factory;

    public JahrgangTests(JahrgangServer server) => _factory = server.Factory;

    /// <summary>
    /// A year with empty content; 4711 is the customer number the other tests use by default.
    /// </summary>
    private static JObject Jahrgang(Guid id, string bundesland, string kundennummer = "4711") =>
        new() { ["id"] = id, ["bundesland"] = bundesland, ["kundennummer"] = kundennummer, ["contentString"] = "{}" };

    /// <summary>
    /// A set for Klassenstufe 3, with the given object serialised into contentString.
    /// </summary>
    private static JObject Satz(Guid id, Guid jahrgangId, int schuljahr, int halbjahr, object content) => new()
    {
        ["id"] = id, ["jahrgangId"] = jahrgangId, ["schuljahr"] = schuljahr, ["halbjahr"] = halbjahr, ["klassenstufe"] = 3,
        ["contentString"] = JsonConvert.SerializeObject(content),
    };

    private static JObject Schueler(Guid id, Guid jahrgangId, object content) =>
        new() { ["id"] = id, ["jahrgangId"] = jahrgangId, ["contentString"] = JsonConvert.SerializeObject(content) };

    /// <summary>
    /// Builds the request body. Lists that are not given are sent as empty arrays, so the server
    /// always receives all four.
    /// </summary>
    private static StringContent Scope(IEnumerable<JObject> jahrgaenge, IEnumerable<JObject> saetze, IEnumerable<JObject>? schuelers = null, IEnumerable<JToken>? zeugnisse = null) =>
        new(new JObject
        {
            ["jahrgaenge"] = new JArray(jahrgaenge), ["zeugnissaetze"] = new JArray(saetze),
            ["schuelers"] = new JArray(schuelers ?? []), ["zeugnisse"] = new JArray(zeugnisse ?? []),
        }.ToString(), Encoding.UTF8, "application/json");

    /// <summary>
    /// Parses the contentString of a set, pupil or report into an object.
    /// </summary>
    private static JObject Content(JToken container) => JObject.Parse((string)container["contentString"]!);

    private static async Task<JObject> Json(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // On a failing status, the response text becomes the assertion message.
        Assert.True(response.IsSuccessStatusCode, text);
        return JObject.Parse(text);
    }

    /// <summary>A year with its first set (Klasse 3a), created by createJahrgang; pupils are sent along when given.</summary>
    private static async Task<(Guid Jahrgang, Guid Satz)> CreateAsync(HttpClient client, string bundesland, int? schuljahr = null, int halbjahr = 1,
        string kundennummer = "4711", params JObject[] schuelers)
    {
        // The client chooses both ids, and the server must answer with the year id it was given.
        var (jg, zs) = (Guid.NewGuid(), Guid.NewGuid());
        var satz = Satz(zs, jg, schuljahr ?? Jetzt, halbjahr, new { klassenbezeichnung = "3a", klassenleitung = "Frau Roth", zeugnislevel = 1 });
        // Each pupil sent along gets the new year's id written into its jahrgangId, so callers can
        // pass Guid.Empty.
        var response = await client.PostAsync($"/api/Jahrgang/createJahrgang?zeugnissatzId={zs}",
            Scope([Jahrgang(jg, bundesland, kundennummer)], [satz], schuelers.Select(s => { s["jahrgangId"] = jg; return s; })));
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        Assert.Equal(jg, await response.Content.ReadFromJsonAsync<Guid>());
        return (jg, zs);
    }

    /// <summary>
    /// Without an id the server chooses which year to return; the tests that call it this way have
    /// just created the year they expect.
    /// </summary>
    private static async Task<JObject> GetJahrgangAsync(HttpClient client, Guid? id = null) =>
        await Json(await client.GetAsync("/api/Jahrgang/getJahrgang" + (id == null ? "" : $"?idJahrgang={id}")));

    private async Task<HttpClient> AdminClientAsync()
    {
        // Adds the admin account on every call, then signs it in and keeps its token as the
        // default bearer header.
        _factory.AddToDatabase(TestUsers.NewUser(JahrgangServer.AdminEmail, "Geheim-123"));
        var client = _factory.CreateClient();
        var login = await Json(await client.PostAsJsonAsync("/api/auth/signin", new { username = JahrgangServer.AdminEmail, password = "Geheim-123" }));
        client.DefaultRequestHeaders.Authorization = new("Bearer", (string)login["jwtToken"]!);
        return client;
    }

    /// <summary>
    /// For each state, the test names a subject key the first report must contain and a content
    /// field that must not be null; the unknown code XX gives a report with no subjects.
    /// </summary>
    [Theory]
    [InlineData("SL", "fachbezogeneLernLeistungsentwicklung", null)]
    [InlineData("RP", "deutschSachunterricht", "unterschriftSchuelerVisibleOverride")]
    [InlineData("HE", "deutschIntensiv", "anlageTyp")]
    [InlineData("BW", "fremdsprache", null)]
    [InlineData("NI", "lernstandEnglisch", null)]
    [InlineData("XX", null, null)]
    public async Task CreateJahrgangGivesOnePupilAReportWithTheSubjectsOfItsState(string bundesland, string? fach, string? vorgabe)
    {
        var client = await _factory.SignedInClientAsync();
        // No pupils are sent, yet the server creates one pupil with one report in the new set.
        var (jg, zs) = await CreateAsync(client, bundesland);

        var scope = await GetJahrgangAsync(client);
        Assert.Equal(jg, (Guid)scope["jahrgaenge"]![0]!["id"]!);
        Assert.Equal(zs, (Guid)Assert.Single(scope["zeugnissaetze"]!)["id"]!);
        var schueler = Assert.Single(scope["schuelers"]!);
        var zeugnis = Assert.Single(scope["zeugnisse"]!);
        Assert.Equal((Guid)schueler["id"]!, (Guid)zeugnis["schuelerId"]!);
        var content = Content(zeugnis);
        // The report takes zeugnislevel 1 from the content of its set.
        Assert.Equal(1, (int)content["zeugnislevel"]!);
        var faecher = content["faecher"]!.Select(f => (string)f["key"]!).ToList();
        if (fach == null) Assert.Empty(faecher);
        else Assert.Contains(fach, faecher);
        if (vorgabe != null) Assert.NotEqual(JTokenType.Null, content[vorgabe]!.Type);
    }

    [Fact]
    public async Task SchoolYearIsSavedListedCountedFoundAndDeleted()
    {
        var client = await _factory.SignedInClientAsync();
        var (jg, zs) = await CreateAsync(client, "SL");
        var scope = await GetJahrgangAsync(client, jg);

        var satz = (JObject)scope["zeugnissaetze"]![0]!;
        satz["contentString"] = JsonConvert.SerializeObject(new { klassenbezeichnung = "3b", klassenleitung = "Frau Roth", zeugnislevel = 1 });
        // The whole scope is sent back with only the set's content changed.
        var update = await client.PutAsync("/api/Jahrgang/update", new StringContent(scope.ToString(), Encoding.UTF8, "application/json"));
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());
        Assert.Equal("3b", (string)Content((await GetJahrgangAsync(client))["zeugnissaetze"]![0]!)["klassenbezeichnung"]!);

        var all = await Json(await client.GetAsync("/api/Jahrgang/getAll"));
        Assert.Equal(jg, (Guid)Assert.Single(all["activeScope"]!["jahrgaenge"]!)["id"]!);
        Assert.Empty(all["archivedJahrgaenge"]!);
        Assert.Equal("1", await client.GetStringAsync("/api/Jahrgang/getCount"));
        // With readable data this check answers false.
        Assert.Equal("false", await client.GetStringAsync("/api/Jahrgang/throwsCryptographicException"));

        // The client asks before it creates a year: a new year with a set like an existing one.
        var neu = Guid.NewGuid();
        var gleich = Satz(Guid.NewGuid(), neu, Jetzt, 1, new { klassenbezeichnung = "3b", klassenleitung = "Frau Roth", zeugnislevel = 1 });
        var anders = Satz(Guid.NewGuid(), neu, Jetzt, 0, new { klassenbezeichnung = "3b", klassenleitung = "Frau Roth", zeugnislevel = 1 });
        // gleich matches the existing set in year, half-year and content, so the server answers
        // with that set's id as a JSON string. anders differs only in having half-year 0 and gets
        // an empty answer.
        foreach (var (probe, expected) in new[] { (gleich, $"\"{zs}\""), (anders, "") })
        {
            var found = await client.PostAsync($"/api/Jahrgang/isJahrgangVorhanden?zeugnissatzId={probe["id"]}", Scope([Jahrgang(neu, "SL")], [probe]));
            Assert.Equal(expected, await found.Content.ReadAsStringAsync());
        }

        // Deleting the set leaves the year in place; deleting the year afterwards brings the count
        // back to 0.
        Assert.True((await client.DeleteAsync($"/api/Jahrgang/deleteZeugnissatz?id={zs}")).IsSuccessStatusCode);
        Assert.Empty((await GetJahrgangAsync(client, jg))["zeugnissaetze"]!);
        Assert.True((await client.DeleteAsync($"/api/Jahrgang/deleteJahrgang?idJahrgang={jg}")).IsSuccessStatusCode);
        Assert.Equal("0", await client.GetStringAsync("/api/Jahrgang/getCount"));
        Assert.Empty((await GetJahrgangAsync(client))["jahrgaenge"]!);
        // Deleting a year leaves a zip file somewhere under the data folder.
        Assert.NotEmpty(Directory.GetFiles(_factory.BasePath, "*.zip", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task StaleYearIdGivesAnEmptyScope()
    {
        var client = await _factory.SignedInClientAsync();
        Assert.Empty((await GetJahrgangAsync(client, Guid.NewGuid()))["jahrgaenge"]!);
        Assert.Empty((await Json(await client.GetAsync($"/api/Reports/getJahrgang?idJahrgang={Guid.NewGuid()}")))["jahrgaenge"]!);
    }

    [Fact]
    public async Task ReadOnlyLicenceRefusesANewYear()
    {
        // The licence is built from JSON and given a read-only start of yesterday, so the
        // restriction is already in force when the year is created.
        var lizenz = JsonConvert.DeserializeObject<Schullizenz>("{\"Kundennummer\":\"RO-1\",\"Bundesland\":\"SL\"}")!;
        lizenz.ReadOnlyRestrictedFrom = DateTime.Today.AddDays(-1);
        _factory.AddToDatabase(lizenz);
        var client = await _factory.SignedInClientAsync();
        var zs = Guid.NewGuid();
        var jg = Guid.NewGuid();
        var response = await client.PostAsync($"/api/Jahrgang/createJahrgang?zeugnissatzId={zs}",
            Scope([Jahrgang(jg, "SL", "RO-1")], [Satz(zs, jg, 2023, 0, new { })]));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The refusal is a bad request whose text names the write-protected licence.
        Assert.Contains("Lizenz schreibgeschützt", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PupilsAreAddedWithAReportInTheNewestSetAndDeletedWithTheirReports()
    {
        var client = await _factory.SignedInClientAsync();
        // The first set is half-year 0 of the current year. The update adds half-year 1 of the
        // same year, which becomes the newest set.
        var (jg, _) = await CreateAsync(client, "HE", Jetzt, 0);
        var neuesterSatz = Guid.NewGuid();
        var update = await client.PutAsync("/api/Jahrgang/update", Scope([], [Satz(neuesterSatz, jg, Jetzt, 1, new { zeugnislevel = 2 })]));
        Assert.True(update.IsSuccessStatusCode);

        // A new pupil gets exactly one report, in the newest set, with zeugnislevel 2 taken from
        // that set and Keine as the HE default for anlageTyp.
        var created = await Json(await client.PostAsync($"/api/Schueler/create?idJahrgang={jg}", null));
        var zeugnis = Assert.Single(created["zeugnisse"]!);
        Assert.Equal(neuesterSatz, (Guid)zeugnis["zeugnissatzId"]!);
        Assert.Equal(2, (int)Content(zeugnis)["zeugnislevel"]!);
        Assert.Equal("Keine", (string)Content(zeugnis)["anlageTyp"]!);

        var (a, b) = (Guid.NewGuid(), Guid.NewGuid());
        var multiple = await Json(await client.PostAsync($"/api/Schueler/createMultiple?jahrgangId={jg}",
            Scope([Jahrgang(jg, "HE")], [], [Schueler(a, jg, new { name = "Berg", vorname = "Anna" }), Schueler(b, jg, new { name = "Tal", vorname = "Ben" })])));
        // The answer holds reports for the whole year. Only those in the newest set that belong to
        // the two new pupils are kept, and their content carries each pupil's first name.
        var neue = multiple["zeugnisse"]!.Where(z => (Guid)z["zeugnissatzId"]! == neuesterSatz && (Guid)z["schuelerId"]! != (Guid)zeugnis["schuelerId"]!).ToList();
        Assert.Equal(["Anna", "Ben"], neue.Select(z => (string)Content(z)["schuelerVorname"]!).Order());

        // Deleting a pupil also removes that pupil's reports, while the other pupil's reports
        // stay.
        Assert.True((await client.DeleteAsync($"/api/Schueler/delete?idSchueler={a}")).IsSuccessStatusCode);
        var scope = await GetJahrgangAsync(client, jg);
        Assert.DoesNotContain(scope["schuelers"]!, s => (Guid)s["id"]! == a);
        Assert.DoesNotContain(scope["zeugnisse"]!, z => (Guid)z["schuelerId"]! == a);
        Assert.Contains(scope["zeugnisse"]!, z => (Guid)z["schuelerId"]! == b);
    }

    /// <summary>Carries a year whose one pupil has a report with the given content forward into the next school year.</summary>
    private async Task<(JObject Scope, Guid Satz, Guid Schueler)> CarryForwardAsync(HttpClient client, string bundesland, object zeugnisContent, bool loesche = false, bool neuerSchueler = false)
    {
        // The pupil is created in set 2023, half-year 1. Its report content is then merged with
        // the given values and saved by an update.
        var schueler = Guid.NewGuid();
        var (jg, zs) = await CreateAsync(client, bundesland, 2023, 1, "4711", Schueler(schueler, Guid.Empty, new { name = "Berg", vorname = "Anna" }));
        var scope = await GetJahrgangAsync(client, jg);
        var zeugnis = (JObject)scope["zeugnisse"]![0]!;
        var content = Content(zeugnis);
        content.Merge(JObject.FromObject(zeugnisContent));
        zeugnis["contentString"] = content.ToString(Formatting.None);
        // With neuerSchueler, a second pupil joins the year in the same update, before carrying
        // forward.
        if (neuerSchueler)
            ((JArray)scope["schuelers"]!).Add(Schueler(Guid.NewGuid(), jg, new { name = "Neu", vorname = "Nina" }));
        Assert.True((await client.PutAsync("/api/Jahrgang/update", new StringContent(scope.ToString(), Encoding.UTF8, "application/json"))).IsSuccessStatusCode);

        var next = Guid.NewGuid();
        var saetze = (JArray)scope["zeugnissaetze"]!;
        // The next set (2024, half-year 0, class 4a, zeugnislevel 2) is added to the scope; its id
        // in the query tells the server which set to carry forward into.
        saetze.Add(Satz(next, jg, 2024, 0, new { klassenbezeichnung = "4a", zeugnislevel = 2 }));
        // loesche goes into the query string as True or False.
        var result = await Json(await client.PostAsync($"/api/Jahrgang/jahrgangWeiterfuehren?zeugnissatzId={next}&loescheZeugnisinhalt={loesche}",
            new StringContent(scope.ToString(), Encoding.UTF8, "application/json")));
        // The answer holds only the new set.
        Assert.Equal(next, (Guid)Assert.Single(result["zeugnissaetze"]!)["id"]!);
        return (result, next, schueler);
    }

    /// <summary>
    /// Each state clears the named date field of the old report when carrying forward, and BW
    /// clears none of the three. For SL, gespraechEinladungAm becomes null while protokolldatum and
    /// abgangsdatum keep their values.
    /// </summary>
    [Theory]
    [InlineData("SL", "gespraechEinladungAm")]
    [InlineData("RP", "protokolldatum")]
    [InlineData("NI", "abgangsdatum")]
    [InlineData("BW", null)]
    public async Task CarryingForwardCopiesEachReportAndClearsWhatBelongsToTheOldOne(string bundesland, string? geleert)
    {
        var client = await _factory.SignedInClientAsync();
        var (scope, next, schueler) = await CarryForwardAsync(client, bundesland, new
        {
            bemerkungen = "liest gern", zeugnisausgabedatum = "01.02.2024", gespraechEinladungAm = "03.02.2024",
            protokolldatum = "04.02.2024", abgangsdatum = "05.02.2024",
        });
        // bemerkungen is kept and zeugnislevel 2 comes from the new set, while zeugnisausgabedatum
        // is cleared in every state.
        var content = Content(Assert.Single(scope["zeugnisse"]!, z => (Guid)z["schuelerId"]! == schueler));
        Assert.Equal("liest gern", (string)content["bemerkungen"]!);
        Assert.Equal(2, (int)content["zeugnislevel"]!);
        Assert.Equal(JTokenType.Null, content["zeugnisausgabedatum"]!.Type);
        foreach (var feld in new[] { "gespraechEinladungAm", "protokolldatum", "abgangsdatum" })
            Assert.Equal(feld == geleert, content[feld]!.Type == JTokenType.Null);

        var alle = await GetJahrgangAsync(client, (Guid)scope["jahrgaenge"]![0]!["id"]!);
        // The old report remains, so the pupil now has two.
        Assert.Equal(2, alle["zeugnisse"]!.Count(z => (Guid)z["schuelerId"]! == schueler));
    }

    [Fact]
    public async Task CarryingForwardCountsTheSaarlandAttendanceYearOnAndGivesANewPupilAFullReport()
    {
        var client = await _factory.SignedInClientAsync();
        var (scope, _, schueler) = await CarryForwardAsync(client, "SL", new { schulbesuchsjahr = 1 }, neuerSchueler: true);
        // Saarland counts the attendance year on: 1 in the old report becomes 2 in the new one.
        Assert.Equal(2, (int)Content(scope["zeugnisse"]!.Single(z => (Guid)z["schuelerId"]! == schueler))["schulbesuchsjahr"]!);

        // The pupil added before carrying forward still gets a full report in the new set, with
        // its name, the new level and the state's subjects.
        var neu = Content(scope["zeugnisse"]!.Single(z => (Guid)z["schuelerId"]! != schueler));
        Assert.Equal("Nina", (string)neu["schuelerVorname"]!);
        Assert.Equal(2, (int)neu["zeugnislevel"]!);
        Assert.Contains(neu["faecher"]!, f => (string)f["key"]! == "fachbezogeneLernLeistungsentwicklung");
    }

    [Fact]
    public async Task CarryingForwardWithClearedContentStartsEachReportAfresh()
    {
        var client = await _factory.SignedInClientAsync();
        var (scope, _, _) = await CarryForwardAsync(client, "RP", new { bemerkungen = "liest gern" }, loesche: true);
        var content = Content(Assert.Single(scope["zeugnisse"]!));
        // With cleared content, bemerkungen is gone, while the pupil's name is filled in again and
        // the RP signature override is set to true.
        Assert.Null(content["bemerkungen"]?.Value<string>());
        Assert.Equal("Anna", (string)content["schuelerVorname"]!);
        Assert.True((bool)content["unterschriftSchuelerVisibleOverride"]!);
    }

    [Fact]
    public async Task ArchivedYearIsRefusedUntilRestoredOrUnlockedByAnAdminToken()
    {
        var client = await _factory.SignedInClientAsync();
        var (jg, _) = await CreateAsync(client, "SL");
        // A manual archive makes the year load fail with a bad request naming it as archived, and
        // getAll lists it with reason manual and the class name from its set.
        Assert.True((await client.PostAsync($"/api/Archive/archive/{jg}", null)).IsSuccessStatusCode);
        var refused = await client.GetAsync($"/api/Jahrgang/getJahrgang?idJahrgang={jg}");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Archivierter Jahrgang", await refused.Content.ReadAsStringAsync());
        var info = Assert.Single((await Json(await client.GetAsync("/api/Jahrgang/getAll")))["archivedJahrgaenge"]!);
        Assert.Equal("manual", (string)info["archiveReason"]!);
        Assert.Equal("3a", (string)info["klassenbezeichnung"]!);
        // A manually archived year can be restored, after which it loads again.
        Assert.True((await client.PostAsync($"/api/Archive/restore/{jg}", null)).IsSuccessStatusCode);
        Assert.Single((await GetJahrgangAsync(client, jg))["jahrgaenge"]!);

        // Hessen: archived by date, no manual restore, only a temporary unlock.
        var (he, _) = await CreateAsync(client, "HE", DateTime.UtcNow.Year - 3);
        // Created three school years back, the year is refused at once and listed with reason
        // auto_hessen, and restore is refused with a text naming Hessen.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/Jahrgang/getJahrgang?idJahrgang={he}")).StatusCode);
        Assert.Equal("auto_hessen", (string)(await Json(await client.GetAsync("/api/Jahrgang/getAll")))["archivedJahrgaenge"]![0]!["archiveReason"]!);
        var restore = await client.PostAsync($"/api/Archive/restore/{he}", null);
        Assert.Equal(HttpStatusCode.BadRequest, restore.StatusCode);
        Assert.Contains("Hessen", await restore.Content.ReadAsStringAsync());

        // The user asks for a request code. A wrong token is refused, and only the admin may turn
        // the code into an unlock token.
        var code = (string)(await Json(await client.GetAsync($"/api/Archive/request-code/{he}")))["requestCode"]!;
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Archive/unlock", new { token = "falsch" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsJsonAsync("/api/Archive/admin/generate", new { requestCode = code })).StatusCode);
        var admin = await AdminClientAsync();
        // An unknown request code is a bad request even for the admin.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/Archive/admin/generate", new { requestCode = "kein-code" })).StatusCode);
        var token = (string)(await Json(await admin.PostAsJsonAsync("/api/Archive/admin/generate", new { requestCode = code, validDays = 3 })))["unlockToken"]!;

        var unlocked = await Json(await client.PostAsJsonAsync("/api/Archive/unlock", new { token }));
        Assert.True((bool)unlocked["success"]!);
        // The unlock lasts validDays from now; the bounds allow a tenth of a day either way.
        Assert.InRange((DateTime)unlocked["validUntil"]!, DateTime.UtcNow.AddDays(2.9), DateTime.UtcNow.AddDays(3.1));
        // While unlocked, the archived year loads again.
        Assert.Single((await GetJahrgangAsync(client, he))["jahrgaenge"]!);
    }

    [Fact]
    public async Task ReportsCountPupilsBySexAndReportsByFormAndListYearsWithTheirClass()
    {
        var client = await _factory.SignedInClientAsync();
        // Three pupils, two with w and one with m, each of whom gets one report in the first set.
        var (jg, zs) = await CreateAsync(client, "BW", null, 1, "4711",
            Schueler(Guid.NewGuid(), Guid.Empty, new { name = "A", geschlecht = "w" }), Schueler(Guid.NewGuid(), Guid.Empty, new { name = "B", geschlecht = "m" }),
            Schueler(Guid.NewGuid(), Guid.Empty, new { name = "C", geschlecht = "w" }));
        var scope = await GetJahrgangAsync(client, jg);
        var zeugnis = (JObject)scope["zeugnisse"]![0]!;
        var content = Content(zeugnis);
        // Only the first report is moved to level 2, so the forms below split 2 to 1.
        content["zeugnislevel"] = 2;
        zeugnis["contentString"] = content.ToString(Formatting.None);
        Assert.True((await client.PutAsync("/api/Jahrgang/update", new StringContent(scope.ToString(), Encoding.UTF8, "application/json"))).IsSuccessStatusCode);

        Assert.Equal(new Dictionary<string, int> { ["w"] = 2, ["m"] = 1 },
            await client.GetFromJsonAsync<Dictionary<string, int>>($"/api/Reports/getGeschlechter?idJahrgang={jg}"));
        // Counted over the signed-in user's reports and keyed by form: two reports at level 1 and
        // one at level 2.
        Assert.Equal(new Dictionary<string, int> { ["Formular 1"] = 2, ["Formular 2"] = 1 },
            await client.GetFromJsonAsync<Dictionary<string, int>>("/api/Reports/getFormulartypen"));
        // The single year is offered with its class name as both the class and the label.
        var option = Assert.Single(JArray.Parse(await client.GetStringAsync("/api/Reports/getJahrgangSelectOptions")));
        Assert.Equal("3a", (string)option["klassenbezeichnung"]!);
        Assert.Equal("3a", (string)option["label"]!);
        // Taken together, the user's years hold the three reports.
        Assert.Equal(3, (await Json(await client.GetAsync("/api/Reports/getAlleJahrgaenge")))["zeugnisse"]!.Count());
        Assert.Equal(zs, (Guid)(await Json(await client.GetAsync($"/api/Reports/getJahrgang?idJahrgang={jg}")))["zeugnissaetze"]![0]!["id"]!);
    }
}
