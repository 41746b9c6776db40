/*
 * Drives the transfer of a school year through the Import and Export endpoints. A transfer file is
 * uploaded, unlocked with its password into a year scope, and that scope is written back with
 * overrideZeugnisse, optionally replacing an existing year. LegacyFile builds zip files in the
 * older format for several states, and the tests also round-trip the server's own exports, both by
 * file and by PIN. Every test signs in under a fresh customer number with its own school licence,
 * so years from different tests never meet on the shared server.
 */
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraRen.Data.Tools;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Tools;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// Empty sealed subclass that gives this test class its own fixture type, with everything inherited
/// from StubbedServer.
/// </summary>
public sealed class TransferServer : StubbedServer
{
}

public class TransferTests : IClassFixture<TransferServer>
{
    /// <summary>
    /// One value does three jobs: it is hashed into Transfer.xml, it encrypts both encrypted
    /// entries of LegacyFile, and it is the default password when unlocking.
    /// </summary>
    private const string Passwort = "Transfer-1";
    private readonly TransferServer _server;

    public TransferTests(TransferServer server) => _server = server;

    /// <summary>
    /// Each row gives the legacy state name written into the sxml, the code the year must end up
    /// with, the grading XML, the expected value of the "deutsch" grade, the subject and optional
    /// area that must receive a text, and whether Jahrgang.xml is included. The grade values are
    /// taken as given: the Saar row with "02" expects 2, while the other rows with "2" expect 11.
    /// </summary>
    [Theory]
    [InlineData("Saar", "SL", "<G_Deutsch>02</G_Deutsch><T_Verhalten_Text>hilfsbereit</T_Verhalten_Text>", 2, "sozialLernArbeitsverhalten", "sozialverhalten", true)]
    [InlineData("RLP", "RP", "<T_LernArbeitsverhalten>arbeitet sorgfaeltig</T_LernArbeitsverhalten><G_Deutsch_Note>2</G_Deutsch_Note>", 11, "sozialLernArbeitsverhalten", "lernArbeitsverhalten", true)]
    [InlineData("He", "HE", "<G_Deutsch>2</G_Deutsch><T_DeutschText>liest gern</T_DeutschText>", 11, "deutsch", null, true)]
    [InlineData("BW", "BW", "<T_Verhalten>hilfsbereit</T_Verhalten><G_Deutsch>2</G_Deutsch>", 11, "sozialLernArbeitsverhalten", "sozialverhalten", true)]
    [InlineData("NDS", "NI", "<G_Deutsch_Note>2</G_Deutsch_Note><T_Deutsch>liest gern</T_Deutsch>", 11, "deutsch", null, false)]
    public async Task LegacyXmlFileImportsIntoSchoolYear(string altesBundesland, string iso, string benotung, float deutsch, string fach, string? bereich, bool mitJahrgangXml)
    {
        var (client, kundennummer) = await ClientAsync();
        var file = LegacyFile(kundennummer, altesBundesland, $"<DocumentElement><Data>{benotung}</Data></DocumentElement>", "3b", mitJahrgangXml);

        var transfer = await UploadAsync(client, file);
        // With Jahrgang.xml present, the reported name is its Title. Without it, the server falls
        // back to the uploaded file name, which UploadAsync defaults to "alt.fzt".
        Assert.Equal(mitJahrgangXml ? "Altjahrgang" : "alt.fzt", (string)transfer["fileName"]!);
        var (scope, json) = await CheckPasswordAsync(client, transfer);

        var jahrgang = scope.Jahrgaenge.Single();
        Assert.Equal(iso, jahrgang.Bundesland);
        Assert.Equal(kundennummer, jahrgang.Kundennummer);
        Assert.Equal("Muster", scope.Schuelers.Single().Content.Name);
        var zeugnis = scope.Zeugnisse.Single();
        // Reading the grade from the scope proves that the grading XML inside the encrypted fxml
        // was parsed for this state.
        Assert.Equal(deutsch, zeugnis.GetBereich("deutsch").Note.Wert);
        Assert.NotNull(zeugnis.GetBereich(fach, bereich).Text);

        await OverrideAsync(client, json, jahrgang.Id);
        // The label is built from the fxml's Schuljahr and class name.
        Assert.Equal("2024 Jahreszeugnis Klasse: 3b", (string)(await ExportInfoAsync(client, jahrgang.Id))["aktuellesZeugnis"]!);
    }

    [Fact]
    public async Task ExportToFileImportsAndReplacesTheMatchingYear()
    {
        var (client, kundennummer) = await ClientAsync();
        // Imports a Saar year first, so the re-imported export has an existing year to be matched
        // against and to replace.
        var altId = (await ImportAsync(client, LegacyFile(kundennummer, "Saar", "<DocumentElement><Data><G_Deutsch>02</G_Deutsch></Data></DocumentElement>"))).Id;

        // The export uses a new password, so the wrong-password and right-password checks below
        // test a value different from the legacy one.
        var response = await client.PostAsync("/api/Export/exportToLocal", Json(new { name = "Muster", vorname = "Max", passwort = "Neu-2", idJahrgang = altId }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("transfer.fzt", response.Content.Headers.ContentDisposition!.FileName);
        var transfer = await UploadAsync(client, await response.Content.ReadAsByteArrayAsync(), "transfer.fzt");
        // The reported name joins the two Bezeichnung fields from the sxml with the name and first
        // name sent with the export.
        Assert.Equal("Jahrgang Herr Lehrer.Frau Rektor - Muster, Max", (string)transfer["fileName"]!);

        var falsch = await client.PostAsync("/api/Import/importCheckPassword", Json(new { password = "Falsch", transferId = (string)transfer["id"]! }));
        Assert.Equal(HttpStatusCode.BadRequest, falsch.StatusCode);
        Assert.Contains("Passwort ist leider falsch", await falsch.Content.ReadAsStringAsync());

        var (scope, json) = await CheckPasswordAsync(client, transfer, "Neu-2");
        var neu = scope.Jahrgaenge.Single();
        // The new year's Guid, together with class level 3 and class name 3b, leads back to the
        // old year's id.
        var matching = await client.GetStringAsync($"/api/Import/matchingJahrgangId?guid={neu.Guid}&klassenstufe=3&klassenbezeichnung=3b");
        Assert.Equal(altId, JsonConvert.DeserializeObject<Guid>(matching));

        // Replacing the old year leaves it without a current report set, while the new year now
        // exports normally.
        await OverrideAsync(client, json, neu.Id, altId);
        Assert.Equal("NoCurrentZeugnissatz", (string)(await ExportInfoAsync(client, altId))["code"]!);
        Assert.Equal("Success", (string)(await ExportInfoAsync(client, neu.Id))["code"]!);
        Assert.Equal(2, scope.Zeugnisse.Single().GetBereich("deutsch").Note.Wert);
        Assert.NotEmpty(Directory.EnumerateFiles(_server.Factory.BasePath, "*.zip", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task ExportToInternetImportsByPin()
    {
        var (client, kundennummer) = await ClientAsync();
        var id = (await ImportAsync(client, LegacyFile(kundennummer, "Saar", "<DocumentElement><Data><G_Deutsch>02</G_Deutsch></Data></DocumentElement>"))).Id;

        // Uploads the export for the customer number. The answer carries the PIN under which it
        // can be fetched again.
        var export = JObject.Parse(await (await client.PostAsync("/api/Export/exportToInternet",
            Json(new { kundennummer, schuelerIds = Array.Empty<string>(), name = "Muster", vorname = "Max", passwort = Passwort, idJahrgang = id }))).Content.ReadAsStringAsync());
        Assert.Equal("Success", (string)export["code"]!);
        var pin = (string)export["pin"]!;

        var unbekannt = await client.GetAsync($"/api/Import/importFromInternet?pin=gibtsnicht&kundennummer={kundennummer}");
        Assert.Equal(HttpStatusCode.BadRequest, unbekannt.StatusCode);
        Assert.Contains("Die PIN existiert nicht", await unbekannt.Content.ReadAsStringAsync());

        // A known PIN returns the same transfer object as a file upload, so it is unlocked with
        // CheckPasswordAsync in the same way.
        var transfer = JObject.Parse(await client.GetStringAsync($"/api/Import/importFromInternet?pin={pin}&kundennummer={kundennummer}"));
        Assert.Equal("Jahrgang Herr Lehrer.Frau Rektor - Muster, Max", (string)transfer["fileName"]!);
        var (scope, _) = await CheckPasswordAsync(client, transfer);
        Assert.Equal("Muster", scope.Schuelers.Single().Content.Name);
    }

    /// <summary>
    /// The export's XML entries alone (without the JSON scope) give back the same year: the RLP learning/working
    /// text stays apart from the whole-area text.
    /// </summary>
    [Fact]
    public async Task ExportedXmlReadsBackTheSame()
    {
        var (client, kundennummer) = await ClientAsync();
        var id = (await ImportAsync(client, LegacyFile(kundennummer, "RLP",
            "<DocumentElement><Data><T_LernArbeitsSozialverhalten>Gesamt</T_LernArbeitsSozialverhalten><T_LernArbeitsverhalten>Teil</T_LernArbeitsverhalten><G_Deutsch_Note>3</G_Deutsch_Note></Data></DocumentElement>"))).Id;
        var export = await (await client.PostAsync("/api/Export/exportToLocal", Json(new { name = "M", vorname = "M", passwort = Passwort, idJahrgang = id }))).Content.ReadAsByteArrayAsync();

        var (mitJson, _) = await CheckPasswordAsync(client, await UploadAsync(client, export));
        // Removing jahrgang.json leaves the server only the XML entries to rebuild the year from.
        var (nurXml, _) = await CheckPasswordAsync(client, await UploadAsync(client, WithoutEntry(export, "jahrgang.json")));

        foreach (var scope in new[] { mitJson, nurXml })
        {
            var zeugnis = scope.Zeugnisse.Single();
            Assert.Equal("Teil", zeugnis.GetBereich("sozialLernArbeitsverhalten", "lernArbeitsverhalten").Text);
            Assert.Equal("Gesamt", zeugnis.GetBereich("sozialLernArbeitsverhalten").Text);
            // The legacy RLP grade 3 is stored as 8 and must read back as 8 by either path.
            Assert.Equal(8, zeugnis.GetBereich("deutsch").Note.Wert);
            Assert.Equal("3b", scope.Zeugnissaetze.Single().Content.Klassenbezeichnung);
            Assert.Equal("Muster", scope.Schuelers.Single().Content.Name);
        }
        // Both paths must yield the same year Guid, so the XML entries carry it as well.
        Assert.Equal(mitJson.Jahrgaenge.Single().Guid, nurXml.Jahrgaenge.Single().Guid);
    }

    [Theory]
    [InlineData("3b", "3c", false)]
    [InlineData("Bären", "Bären", true)]
    [InlineData("Bären", "Igel", false)]
    public async Task MatchingJahrgangIdComparesTheStoredClassName(string gespeichert, string eingehend, bool passt)
    {
        var (client, kundennummer) = await ClientAsync();
        var jahrgang = await ImportAsync(client, LegacyFile(kundennummer, "Saar", "<DocumentElement><Data /></DocumentElement>", gespeichert));

        var response = await client.GetAsync($"/api/Import/matchingJahrgangId?guid={jahrgang.Guid}&klassenstufe=3&klassenbezeichnung={eingehend}");
        // A match returns the year id as a JSON string. No match gives either an empty body or an
        // empty JSON string, and both trim to "". Across the rows, "3b" against "3c" fails, equal
        // "Bären" matches, and "Bären" against "Igel" fails.
        Assert.Equal(passt ? jahrgang.Id.ToString() : "", (await response.Content.ReadAsStringAsync()).Trim('"'));
    }

    [Fact]
    public async Task ResetImportDropsTheStoredFile()
    {
        var (client, kundennummer) = await ClientAsync();
        var transfer = await UploadAsync(client, LegacyFile(kundennummer, "Saar", ""));
        var transferId = Guid.Parse((string)transfer["id"]!);
        (await client.GetAsync($"/api/Import/resetImport?transferId={transferId}")).EnsureSuccessStatusCode();
        // IgnoreQueryFilters also counts rows hidden by a global query filter, so the stored file
        // must really be gone, not merely filtered out.
        using var scope = _server.Factory.Services.CreateScope();
        Assert.False(scope.ServiceProvider.GetRequiredService<IApplicationDbContext>().TransferFiles.IgnoreQueryFilters().Any(t => t.Id == transferId));
    }

    private async Task<(HttpClient, string)> ClientAsync()
    {
        // The upper bound of Random.Next is exclusive, so this gives "T" plus a number from 100000
        // to 999998.
        var kundennummer = "T" + Random.Shared.Next(100000, 999999);
        // The licence is built by a JSON round trip of an anonymous object, so only Kundennummer
        // is set and every other member keeps whatever deserialisation leaves it. It is stored
        // before the sign-in.
        _server.Factory.AddToDatabase(JsonConvert.DeserializeObject<Schullizenz>(JsonConvert.SerializeObject(new { Kundennummer = kundennummer }))!);
        return (await _server.Factory.SignedInClientAsync(kundennummer), kundennummer);
    }

    private static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

    private static async Task<JObject> UploadAsync(HttpClient client, byte[] file, string name = "alt.fzt")
    {
        var response = await client.PostAsync("/api/Import/upload", new MultipartFormDataContent { { new ByteArrayContent(file), "file", name } });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    private static async Task<(JahrgangScopeDto Scope, string Json)> CheckPasswordAsync(HttpClient client, JObject transfer, string password = Passwort)
    {
        // Returns both the typed scope for assertions and the raw JSON, which OverrideAsync posts
        // back unchanged. The body doubles as the assertion message, so a refused request shows
        // the server's reason.
        var response = await client.PostAsync("/api/Import/importCheckPassword", Json(new { password, transferId = (string)transfer["id"]! }));
        var json = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, json);
        return (JsonConvert.DeserializeObject<JahrgangScopeDto>(json)!, json);
    }

    private static async Task OverrideAsync(HttpClient client, string scopeJson, Guid jahrgangId, Guid? replace = null)
    {
        // A null replace becomes an empty jahrgangToReplaceId value in the query, which is how
        // plain imports are sent.
        var response = await client.PostAsync($"/api/Import/overrideZeugnisse?jahrgangId={jahrgangId}&jahrgangToReplaceId={replace}",
            new StringContent(scopeJson, Encoding.UTF8, "application/json"));
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    private static async Task<JahrgangContainer> ImportAsync(HttpClient client, byte[] file)
    {
        // Upload, unlock with the default password, and write the year under its own id. The
        // returned container comes from the scope.
        var (scope, json) = await CheckPasswordAsync(client, await UploadAsync(client, file));
        await OverrideAsync(client, json, scope.Jahrgaenge.Single().Id);
        return scope.Jahrgaenge.Single();
    }

    private static async Task<JObject> ExportInfoAsync(HttpClient client, Guid id) =>
        JObject.Parse(await client.GetStringAsync($"/api/Export/getExportInfo?idJahrgang={id}"));

    /// <summary>
    /// A transfer file of the older desktop program: Name.xml, Transfer.xml and the encrypted Name.fxml and
    /// Name.sxml, with one pupil, one report set and its report carrying the state's grading XML.
    /// </summary>
    private static byte[] LegacyFile(string kundennummer, string bundesland, string benotung, string klasse = "3b", bool mitJahrgangXml = true)
    {
        // The grading XML is escaped, so it sits as text inside the benotung element instead of
        // becoming child elements. All rows use id 1, so the pupil, the report set and the report
        // belong together.
        var fxml = $"""
            <RenvodorDataSet xmlns="http://tempuri.org/RenvodorDataSet.xsd">
              <Schueler><Name>Muster</Name><Vorname>Mia</Vorname><Weiterfuehren>true</Weiterfuehren><id>1</id></Schueler>
              <Zeugnissatz><Schuljahr>2024</Schuljahr><Halbjahr>1</Halbjahr><Klassenstufe>3</Klassenstufe><id>1</id><Klassenbezeichnung>{klasse}</Klassenbezeichnung></Zeugnissatz>
              <Zeugnis><schueler_id>1</schueler_id><zeugniskopf_id>1</zeugniskopf_id><benotung>{SecurityElement.Escape(benotung)}</benotung><id>1</id></Zeugnis>
            </RenvodorDataSet>
            """;
        var sxml = $"""
            <SchoolDataSet xmlns="http://tempuri.org/SchoolDataSet.xsd">
              <Schule><Bezeichnung_Schulleiter>Frau Rektor</Bezeichnung_Schulleiter><Bezeichnung_Klassenleiter>Herr Lehrer</Bezeichnung_Klassenleiter><id>1</id><Bundesland>{bundesland}</Bundesland></Schule>
            </SchoolDataSet>
            """;
        // Transfer.xml stays plain and carries a fresh Guid, the hash of Passwort and the customer
        // number. The two dataset entries are encrypted with Passwort.
        var entries = new Dictionary<string, byte[]>
        {
            ["Transfer.xml"] = Encoding.UTF8.GetBytes($"<TransferMetaData><Guid>{Guid.NewGuid()}</Guid><PasswordHash>{PasswordHelper.ComputePasswordHash(Passwort)}</PasswordHash><DatabaseVersion>1</DatabaseVersion><Kundennummer>{kundennummer}</Kundennummer></TransferMetaData>"),
            ["Jahrgang.fxml"] = StringEncryptionHelper.Encrypt(fxml, Passwort, 1),
            ["Jahrgang.sxml"] = StringEncryptionHelper.Encrypt(sxml, Passwort, 1),
        };
        // Leaving Jahrgang.xml out lets the theory check the file-name fallback.
        if (mitJahrgangXml)
            entries["Jahrgang.xml"] = Encoding.UTF8.GetBytes($"<JahrgangItemData><Title>Altjahrgang</Title><Guid>{Guid.NewGuid()}</Guid></JahrgangItemData>");
        using var ms = new MemoryStream();
        // The archive must be disposed before ToArray, because the zip central directory is
        // written only on dispose.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
            foreach (var (name, bytes) in entries)
                using (var entry = zip.CreateEntry(name).Open())
                    entry.Write(bytes);
        return ms.ToArray();
    }

    private static byte[] WithoutEntry(byte[] file, string name)
    {
        using var ms = new MemoryStream();
        // The bytes are copied into an expandable stream because Update mode reads, seeks and
        // rewrites the archive in place.
        ms.Write(file);
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Update))
            zip.GetEntry(name)!.Delete();
        return ms.ToArray();
    }
}
