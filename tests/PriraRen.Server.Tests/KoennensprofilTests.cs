/*
 * Drives the competence-profile HTTP API end to end through a signed-in client. Each test
 * registers a fresh customer with a licence row for one state, loads the grid for a class level,
 * edits areas in the returned JSON, then saves it locally or uploads it and reloads to see what
 * was kept. Helper methods hide the JSON paths, so tests address an area by subject key and area
 * key and replace its version and items in place. The version the client sends against the one the
 * server holds decides both the per-area upload result and the merge on load. The last two tests
 * follow a grid into report sets through the Jahrgang API.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraRen.Server.ContentModel;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// The server with the stand-in of the competence-profile server.
/// </summary>
public class KoennensprofilServer : StubbedServer
{
}

/// <summary>
/// Every test creates its own customer number, so the assertions about one customer's grid do not
/// depend on rows that other tests leave in the shared fixture.
/// </summary>
public class KoennensprofilTests : IClassFixture<KoennensprofilServer>
{
    private readonly ServerFactory _factory;

    public KoennensprofilTests(KoennensprofilServer server) => _factory = server.Factory;

    /// <summary>
    /// A signed-in user of a new customer number that holds a licence row for the state.
    /// </summary>
    private async Task<(HttpClient Client, string Kundennummer)> SchuleAsync(string bundesland)
    {
        // The number is "K" plus the first eight hex digits of a new GUID, nine characters in all,
        // so each call practically gets a number of its own.
        var kundennummer = "K" + Guid.NewGuid().ToString("N")[..8];
        // The licence is built by serializing an anonymous object and deserializing it as
        // Schullizenz, so only Kundennummer and Bundesland come from the test. The row is stored
        // before the sign-in, so the client already has a licence behind it.
        _factory.AddToDatabase(JsonConvert.DeserializeObject<Schullizenz>(
            JsonConvert.SerializeObject(new { Kundennummer = kundennummer, Bundesland = bundesland }))!);
        return (await _factory.SignedInClientAsync(kundennummer), kundennummer);
    }

    /// <summary>
    /// Any status other than 200 fails the test before parsing, so a server error shows up as a
    /// status mismatch instead of a JSON exception.
    /// </summary>
    private static async Task<JToken> GetAsync(HttpClient client, string path)
    {
        var response = await client.GetAsync(path);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        // An empty body is not valid JSON for JToken.Parse, so it is mapped to a JSON null token;
        // endpoints that answer with nothing give that token.
        return text == "" ? JValue.CreateNull() : JToken.Parse(text);
    }

    private static async Task<JToken> PostAsync(HttpClient client, string path, JToken? body = null)
    {
        // A missing body is sent as an empty string with a JSON content type, which the body-less
        // call to updateZeugnissatzRaster uses.
        var response = await client.PostAsync(path, new StringContent(body?.ToString() ?? "", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        return text == "" ? JValue.CreateNull() : JToken.Parse(text);
    }

    /// <summary>
    /// The class level defaults to "3_1"; the carry-forward test loads "3_2" for the second
    /// half-year.
    /// </summary>
    private static Task<JToken> LoadAsync(HttpClient client, string kundennummer, string klassenstufe = "3_1") =>
        GetAsync(client, $"/api/Koennensprofil/loadRaster?kundennummer={kundennummer}&klassenstufe={klassenstufe}");

    /// <summary>
    /// The upload answers with one entry per area, and each entry becomes a pair such as
    /// deutsch_lesen → Updated. ToDictionary throws if the server reports the same area twice. The
    /// overwrite flag reaches the query string as True or False.
    /// </summary>
    private static async Task<Dictionary<string, string>> UploadAsync(HttpClient client, JToken raster, string bundesland, bool overwrite = false) =>
        (await PostAsync(client, $"/api/Koennensprofil/uploadRaster?overwrite={overwrite}&bundesland={bundesland}", raster))
            .ToDictionary(r => (string)r["bereich"]!, r => (string)r["result"]!);

    /// <summary>
    /// Single demands exactly one subject with the key, while First takes the first matching area.
    /// Passing null matches an area whose key is null or absent, which is how the musik area
    /// without a key is addressed.
    /// </summary>
    private static JToken Bereich(JToken raster, string fach, string? bereich) =>
        raster["raster"]!["faecher"]!.Single(f => (string)f["key"]! == fach)["bereiche"]!.First(b => (string?)b["key"] == bereich);

    /// <summary>
    /// Works on the JToken in place, so the change lands in the raster object that the caller later
    /// saves or uploads.
    /// </summary>
    private static void Edit(JToken bereich, int? version, params string[] texts)
    {
        // A null version is written as a JSON null, not removed. The tests use null for areas the
        // server never versioned, -1 for edits on top of a loaded server version, and -999999999
        // on a first upload.
        bereich["version"] = version;
        // Replaces all items. Each text doubles as its guid and every item goes into group G, so
        // Texts reads back exactly the list passed in.
        bereich["items"] = new JArray(texts.Select(t => new JObject { ["guid"] = t, ["gruppe"] = "G", ["text"] = t }));
    }

    private static string[] Texts(JToken bereich) => bereich["items"]!.Select(i => (string)i["text"]!).ToArray();

    /// <summary>
    /// Drops unchanged areas and formats the rest as key:result. For example, one changed area
    /// among 22 gives the single string deutsch_lesen:Updated, so assertions don't depend on the
    /// other results.
    /// </summary>
    private static IEnumerable<string> Changed(Dictionary<string, string> results) =>
        results.Where(r => r.Value != "NothingToDo").Select(r => $"{r.Key}:{r.Value}");

    [Fact]
    public async Task RlpLoadRasterMergesServerItemsWithOwnEdits()
    {
        var (client, kdnr) = await SchuleAsync("RP");
        var raster = await LoadAsync(client, kdnr);
        Assert.Equal(9, raster["raster"]!["faecher"]!.Count());

        Edit(Bereich(raster, "deutsch", "lesen"), -999999999, "A");
        await PostAsync(client, "/api/Koennensprofil/saveRaster", raster);
        // The first RP upload of the edited area reports all 22 areas and marks only this one
        // Updated. Afterwards the load hands the area back with version 1 and the uploaded items.
        var results = await UploadAsync(client, raster, "RP");
        Assert.Equal(22, results.Count);
        Assert.Equal(["deutsch_lesen:Updated"], Changed(results));

        raster = await LoadAsync(client, kdnr);
        Assert.Equal(1, (int?)Bereich(raster, "deutsch", "lesen")["version"]);
        Assert.Equal(["A"], Texts(Bereich(raster, "deutsch", "lesen")));

        // An edit on the current server version and an area only this client has both survive the merge.
        Edit(Bereich(raster, "deutsch", "lesen"), -1, "A", "B");
        var eigenerBereich = new JObject { ["key"] = "eigenerBereich" };
        Edit(eigenerBereich, null, "S");
        ((JArray)raster["raster"]!["faecher"]!.Single(f => (string)f["key"]! == "deutsch")["bereiche"]!).Add(eigenerBereich);
        // The grid is saved but not uploaded, so the reload shows what the load merges from the
        // local store, not what the server holds.
        await PostAsync(client, "/api/Koennensprofil/saveRaster", raster);
        raster = await LoadAsync(client, kdnr);
        // The version stays -1 instead of returning to the server's 1, so the local edit won over
        // the server copy.
        Assert.Equal(-1, (int?)Bereich(raster, "deutsch", "lesen")["version"]);
        Assert.Equal(["A", "B"], Texts(Bereich(raster, "deutsch", "lesen")));
        Assert.Equal(["S"], Texts(Bereich(raster, "deutsch", "eigenerBereich")));
    }

    [Fact]
    public async Task HeUploadStoresTheNewVersionsSoTheNextUploadHasNothingToDo()
    {
        var (client, kdnr) = await SchuleAsync("HE");
        var raster = await LoadAsync(client, kdnr);
        // The HE grid holds only these two subjects; Order makes the check independent of the
        // order the server returns.
        Assert.Equal(["deutsch", "sozialLernArbeitsverhalten"], raster["raster"]!["faecher"]!.Select(f => (string)f["key"]!).Order());

        Edit(Bereich(raster, "deutsch", "lesen"), null, "A");
        // Headers are versioned apart from the areas and appear in the upload results under the
        // name Kopfbereich.
        raster["raster"]!["headers"] = new JArray("sicher", "teilweise");
        await PostAsync(client, "/api/Koennensprofil/saveRaster", raster);
        // An area saved with a null version and the changed headers are both reported Updated on
        // the first HE upload.
        Assert.Equal(["deutsch_lesen:Updated", "Kopfbereich:Updated"], Changed(await UploadAsync(client, raster, "HE")));

        // downloadRaster fetches the grid from the profile server: the uploaded area now has
        // version 1 and the headers have headersVersion 1.
        raster = await GetAsync(client, $"/api/Koennensprofil/downloadRaster?klassenstufe=3_1&bundesland=HE&kundennummer={kdnr}");
        Assert.Equal(1, (int?)Bereich(raster, "deutsch", "lesen")["version"]);
        Assert.Equal(["sicher", "teilweise"], raster["raster"]!["headers"]!.Select(h => (string)h!));
        Assert.Equal(1, (int?)raster["raster"]!["headersVersion"]);

        Edit(Bereich(raster, "deutsch", "lesen"), -1, "A", "B");
        ((JArray)raster["raster"]!["headers"]!).Add("nicht");
        // Setting -1 marks the headers as edited on top of the downloaded version, the same way as
        // for the area.
        raster["raster"]!["headersVersion"] = -1;
        await PostAsync(client, "/api/Koennensprofil/saveRaster", raster);
        Assert.Equal(["deutsch_lesen:Updated", "Kopfbereich:Updated"], Changed(await UploadAsync(client, raster, "HE")));

        raster = await LoadAsync(client, kdnr);
        // The second upload raised headersVersion from 1 to 2. Re-uploading the grid just loaded
        // then finds every area and the headers at their server versions, so Changed is empty.
        Assert.Equal(2, (int?)raster["raster"]!["headersVersion"]);
        Assert.Empty(Changed(await UploadAsync(client, raster, "HE")));

        // With the profile server unreachable the download fails and the stored raster stays.
        var servicesUrl = Environment.GetEnvironmentVariable("FzConfig__ServicesUrl");
        // Environment variables are process-wide, so the old value is kept and put back in
        // finally. Otherwise later tests in the same process would see the changed services URL.
        Environment.SetEnvironmentVariable("FzConfig__ServicesUrl", "http://localhost:9/");
        try
        {
            Assert.NotEqual(HttpStatusCode.OK, (await client.GetAsync($"/api/Koennensprofil/downloadRaster?klassenstufe=3_1&bundesland=HE&kundennummer={kdnr}")).StatusCode);
        }
        finally
        {
            Environment.SetEnvironmentVariable("FzConfig__ServicesUrl", servicesUrl);
        }
        // The failed download left the stored grid alone: the local edit and all three headers
        // still load.
        raster = await LoadAsync(client, kdnr);
        Assert.Equal(["A", "B"], Texts(Bereich(raster, "deutsch", "lesen")));
        Assert.Equal(3, raster["raster"]!["headers"]!.Count());
    }

    [Fact]
    public async Task EditOnAnOlderServerVersionIsSentOnlyWithOverwrite()
    {
        var (client, kdnr) = await SchuleAsync("RP");
        var raster = await LoadAsync(client, kdnr);
        // The first upload puts geometry on the server, and the second, sent with -1, stores B.
        // The raster is not reloaded between them, so it still says -1 afterwards.
        Edit(Bereich(raster, "mathematik", "geometrie"), -999999999, "A");
        await UploadAsync(client, raster, "RP");
        Edit(Bereich(raster, "mathematik", "geometrie"), -1, "B");
        await UploadAsync(client, raster, "RP");

        const string eigene = "/api/Koennensprofil/loadEigene?kundennummer={0}&klassenstufe=3_1&bundesland=RP&fach=mathematik&bereich=geometrie";
        Edit(Bereich(raster, "mathematik", "geometrie"), -1, "C");
        // The same -1 sent again now meets a newer server version. Without overwrite the area is
        // reported ServerResultNewer and the server keeps B.
        Assert.Equal(["mathematik_geometrie:ServerResultNewer"], Changed(await UploadAsync(client, raster, "RP")));
        Assert.Equal(["B"], (await GetAsync(client, string.Format(eigene, kdnr))).Select(i => (string)i["text"]!));

        // With overwrite the same stale edit is pushed anyway and reported Overwriting, and
        // loadEigene then returns C.
        Assert.Equal(["mathematik_geometrie:Overwriting"], Changed(await UploadAsync(client, raster, "RP", overwrite: true)));
        Assert.Equal(["C"], (await GetAsync(client, string.Format(eigene, kdnr))).Select(i => (string)i["text"]!));
    }

    [Fact]
    public async Task EigeneAreThisSchoolsItemsAndAndereSchulenTheOthers()
    {
        var (client1, kdnr1) = await SchuleAsync("RP");
        var (client2, kdnr2) = await SchuleAsync("RP");
        // Two schools of the same state upload different texts into the same subject, area and
        // class level.
        foreach (var (client, kdnr, text) in new[] { (client1, kdnr1, "eins"), (client2, kdnr2, "zwei") })
        {
            var raster = await LoadAsync(client, kdnr, "4_2");
            Edit(Bereich(raster, "religion", "ethik"), -999999999, text);
            await UploadAsync(client, raster, "RP");
        }

        const string query = "?kundennummer={0}&klassenstufe=4_2&bundesland=RP&fach=religion&bereich=ethik";
        var eigene = await GetAsync(client1, "/api/Koennensprofil/loadEigene" + string.Format(query, kdnr1));
        var andere = await GetAsync(client1, "/api/Koennensprofil/loadAndereSchulen" + string.Format(query, kdnr1));
        Assert.Equal(["eins"], eigene.Select(i => (string)i["text"]!));
        // The other-schools list only has to contain the second school's text and leave out the
        // first school's own, so Contains is used rather than Equal.
        Assert.Contains("zwei", andere.Select(i => (string)i["text"]!));
        Assert.DoesNotContain("eins", andere.Select(i => (string)i["text"]!));
    }

    [Theory]
    [InlineData("BW", "mathematik", "daten,groessen,raum,zahlen")]
    [InlineData("NI", "mathematik", "datenZufall,groessenMessen,raumForm,zahlenOperationen")]
    public async Task LoadRasterBuildsANewRasterFromTheStateCatalogue(string bundesland, string fach, string bereiche)
    {
        var (client, kdnr) = await SchuleAsync(bundesland);
        var raster = await LoadAsync(client, kdnr);
        var kpFach = raster["raster"]!["faecher"]!.Single(f => (string)f["key"]! == fach);
        Assert.Equal(bereiche, string.Join(",", kpFach["bereiche"]!.Select(b => (string)b["key"]!).Order()));
        // A grid built from the state catalogue has the catalogue's areas for the subject and no
        // items yet.
        Assert.All(kpFach["bereiche"]!, b => Assert.Empty(b["items"]!));
        // A second load returns the same id, so the first load stored the new grid instead of
        // building another one on each call.
        Assert.Equal((string)raster["id"]!, (string)(await LoadAsync(client, kdnr))["id"]!);
    }

    [Theory]
    [InlineData("SL")]
    [InlineData(null)]
    public async Task LoadRasterFailsForSaarlandAndWithoutLicence(string? bundesland)
    {
        // The null case signs in as K-ohne without adding any licence row; both cases must end in
        // a 500 from loadRaster.
        var (client, kdnr) = bundesland == null ? (await _factory.SignedInClientAsync("K-ohne"), "K-ohne") : await SchuleAsync(bundesland);
        var response = await client.GetAsync($"/api/Koennensprofil/loadRaster?kundennummer={kdnr}&klassenstufe=3_1");
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }

    [Fact]
    public async Task RlpRasterOfAnotherLicenceLoadsTwice()
    {
        // The client signs in under its own customer number but loads the grid for a second RP
        // customer, whose licence row is added directly.
        var (client, _) = await SchuleAsync("RP");
        var zweite = "K" + Guid.NewGuid().ToString("N")[..8];
        _factory.AddToDatabase(JsonConvert.DeserializeObject<Schullizenz>(
            JsonConvert.SerializeObject(new { Kundennummer = zweite, Bundesland = "RP" }))!);
        var first = await LoadAsync(client, zweite);
        // Both loads give the same id, so the grid built for the second number on the first load
        // is the one returned the second time.
        Assert.Equal((string)first["id"]!, (string)(await LoadAsync(client, zweite))["id"]!);
    }

    /// <summary>
    /// Builds the body for createJahrgang and jahrgangWeiterfuehren: one year group and one report
    /// set that points to it by jahrgangId. Without a jahrgang a new one is made with a fresh id,
    /// and passing one from a loaded scope continues that year group. In the HE test, class level 3
    /// with halbjahr 0 takes the grid loaded as 3_1, and halbjahr 1 takes the one loaded as 3_2.
    /// </summary>
    private static JObject Scope(string kdnr, string bundesland, Guid zeugnissatzId, int halbjahr, JToken? jahrgang = null)
    {
        jahrgang ??= new JObject { ["id"] = Guid.NewGuid(), ["kundennummer"] = kdnr, ["bundesland"] = bundesland, ["contentString"] = "{}" };
        return new JObject
        {
            ["jahrgaenge"] = new JArray(jahrgang),
            ["zeugnissaetze"] = new JArray(new JObject
            {
                ["id"] = zeugnissatzId, ["jahrgangId"] = jahrgang["id"], ["schuljahr"] = 2025, ["halbjahr"] = halbjahr,
                ["klassenstufe"] = 3, ["contentString"] = "{\"klassenbezeichnung\":\"3a\"}"
            })
        };
    }

    /// <summary>
    /// A report set keeps its grid as serialized JSON inside contentString, so that text is parsed
    /// and its raster property returned. Callers wrap the result in a new object under raster so
    /// Bereich can walk it like a loaded grid.
    /// </summary>
    private static JToken SetRaster(JToken scope, Guid zeugnissatzId) =>
        JToken.Parse((string)scope["zeugnissaetze"]!.Single(z => (Guid)z["id"]! == zeugnissatzId)["contentString"]!)["raster"]!;

    [Fact]
    public async Task RlpReportSetTakesTheServerRasterAndItsUpdates()
    {
        var (client, kdnr) = await SchuleAsync("RP");
        var raster = await LoadAsync(client, kdnr);
        Edit(Bereich(raster, "musik", null), -999999999, "A");
        await UploadAsync(client, raster, "RP");

        var zsId = Guid.NewGuid();
        // createJahrgang answers with the new year group's id as a JSON string.
        var jahrgangId = (string)(await PostAsync(client, $"/api/Jahrgang/createJahrgang?zeugnissatzId={zsId}", Scope(kdnr, "RP", zsId, 0)))!;
        var scope = await GetAsync(client, $"/api/Jahrgang/getJahrgang?idJahrgang={jahrgangId}");
        Assert.Equal(["A"], Texts(Bereich(new JObject { ["raster"] = SetRaster(scope, zsId) }, "musik", null)));

        var check = $"/api/Jahrgang/checkForRasterUpdate?zeugnissatzId={zsId}&bundesland=RP&kundennummer={kdnr}";
        // Right after creation the set holds the current server grid, so no update is pending.
        Assert.False((bool)await GetAsync(client, check));
        raster = await LoadAsync(client, kdnr);
        Edit(Bereich(raster, "musik", null), -1, "A", "B");
        await UploadAsync(client, raster, "RP");
        // Uploading a newer server version of musik makes checkForRasterUpdate report an update
        // for this set.
        Assert.True((bool)await GetAsync(client, check));

        // updateZeugnissatzRaster copies the newer grid into the set; after that the check is
        // false again and the set holds A and B.
        await PostAsync(client, $"/api/Jahrgang/updateZeugnissatzRaster?zeugnissatzId={zsId}&bundesland=RP&kundennummer={kdnr}");
        Assert.False((bool)await GetAsync(client, check));
        scope = await GetAsync(client, $"/api/Jahrgang/getJahrgang?idJahrgang={jahrgangId}");
        Assert.Equal(["A", "B"], Texts(Bereich(new JObject { ["raster"] = SetRaster(scope, zsId) }, "musik", null)));
    }

    [Fact]
    public async Task HeReportSetsTakeTheUsersRasterWhenCreatedCarriedForwardAndUpdated()
    {
        var (client, kdnr) = await SchuleAsync("HE");
        var zsId = Guid.NewGuid();
        var jahrgangId = (string)(await PostAsync(client, $"/api/Jahrgang/createJahrgang?zeugnissatzId={zsId}", Scope(kdnr, "HE", zsId, 0)))!;
        var check = $"/api/Jahrgang/checkForRasterUpdate?zeugnissatzId={zsId}&bundesland=HE&kundennummer={kdnr}";
        // An HE set created before any grid was saved reports no update.
        Assert.False((bool)await GetAsync(client, check));

        var raster = await LoadAsync(client, kdnr);
        Edit(Bereich(raster, "deutsch", "lesen"), null, "A");
        await PostAsync(client, "/api/Koennensprofil/saveRaster", raster);
        // For HE a local save alone, with no upload, is enough to make the check report an update.
        Assert.True((bool)await GetAsync(client, check));
        await PostAsync(client, $"/api/Jahrgang/updateZeugnissatzRaster?zeugnissatzId={zsId}&bundesland=HE&kundennummer={kdnr}");
        Assert.False((bool)await GetAsync(client, check));
        var scope = await GetAsync(client, $"/api/Jahrgang/getJahrgang?idJahrgang={jahrgangId}");
        Assert.Equal(["A"], Texts(Bereich(new JObject { ["raster"] = SetRaster(scope, zsId) }, "deutsch", "lesen")));

        raster = await LoadAsync(client, kdnr, "3_2");
        Edit(Bereich(raster, "deutsch", "lesen"), null, "Zweites Halbjahr");
        await PostAsync(client, "/api/Koennensprofil/saveRaster", raster);
        var neuId = Guid.NewGuid();
        // Carrying forward into halbjahr 1 takes the user's 3_2 grid, so the new set holds that
        // grid's text and not A.
        var weiter = await PostAsync(client, $"/api/Jahrgang/jahrgangWeiterfuehren?zeugnissatzId={neuId}",
            Scope(kdnr, "HE", neuId, 1, scope["jahrgaenge"]![0]));
        Assert.Equal(["Zweites Halbjahr"], Texts(Bereich(new JObject { ["raster"] = SetRaster(weiter, neuId) }, "deutsch", "lesen")));
    }
}
