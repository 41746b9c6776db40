/*
 * Exercises the text-module endpoints as separate signed-in users: storing and reading modules per
 * field, exporting them to a zip file or to the internet store, and importing them back by
 * appending or by overriding. Each test makes its own user, so modules from one test never show up
 * in another, even though the fixture server is shared. A manual import needs an uploaded transfer
 * first, and a successful import uses that transfer id up.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriraRen.Server.ContentModel;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// Empty subclass that gives this test class its own fixture type, with everything inherited from
/// StubbedServer.
/// </summary>
public class TextbausteinServer : StubbedServer
{
}

public class TextbausteinTests : IClassFixture<TextbausteinServer>
{
    private const string Api = "/api/Textbaustein/";
    private readonly TextbausteinServer _server;

    public TextbausteinTests(TextbausteinServer server) => _server = server;

    /// <summary>
    /// The customer number is "K-" followed by the first 8 of the 32 hex digits of a new GUID, so
    /// it is 10 characters long and fresh for every test.
    /// </summary>
    private Task<HttpClient> NewUserAsync() => _server.Factory.SignedInClientAsync("K-" + Guid.NewGuid().ToString("N")[..8]);

    private static async Task PostAsync(HttpClient client, string feld, string inhalt)
    {
        // The content travels as a JSON string literal in the body, while the field name goes in
        // the query. The call must answer 200.
        var response = await client.PostAsync(Api + "post?feld=" + feld,
            new StringContent(JsonConvert.SerializeObject(inhalt), Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    private static async Task<Dictionary<string, string>> AllAsync(HttpClient client) =>
        JArray.Parse(await client.GetStringAsync(Api + "getAll")).ToDictionary(t => (string)t["feld"]!, t => (string)t["inhalt"]!);

    private static async Task<JObject> GetJsonAsync(HttpClient client, string path) => JObject.Parse(await client.GetStringAsync(Api + path));

    private static async Task<string> UploadAsync(HttpClient client, byte[] file)
    {
        // Sent as the multipart field "file". The answer must carry code Success and the transfer
        // id that the manual import calls take.
        var form = new MultipartFormDataContent { { new ByteArrayContent(file), "file", "transfer.fztb" } };
        var result = JObject.Parse(await (await client.PostAsync(Api + "uploadAsync", form)).Content.ReadAsStringAsync());
        Assert.Equal("Success", (string)result["code"]!);
        return (string)result["transferId"]!;
    }

    [Fact]
    public async Task OwnTextModulesAreStoredAndReadBack()
    {
        var client = await NewUserAsync();
        await PostAsync(client, "Lernen", "liest gern");
        // A second post for the same field replaces the stored content instead of adding to it, as
        // the read-back below shows.
        await PostAsync(client, "Lernen", "liest gern\r\nrechnet sicher");
        await PostAsync(client, "Sozial", "hilft anderen");

        Assert.Equal(JsonConvert.SerializeObject("liest gern\r\nrechnet sicher"), await client.GetStringAsync(Api + "getIntelliTexte?feld=Lernen"));
        // Fields are separated by "|". The unknown field "Fehlt" yields nothing, so exactly one
        // entry comes back.
        var eigene = JArray.Parse(await client.GetStringAsync(Api + "getEigeneVerbalTexte?felder=Sozial|Fehlt"));
        Assert.Equal("hilft anderen", (string)Assert.Single(eigene)["inhalt"]!);
        Assert.Equal(new Dictionary<string, string>
        {
            ["Textbausteine-Lernen.txt"] = "liest gern\r\nrechnet sicher",
            ["Textbausteine-Sozial.txt"] = "hilft anderen",
        }, await AllAsync(client));
    }

    [Fact]
    public async Task FileExportIsImportedByAppendOrOverride()
    {
        var client = await NewUserAsync();
        await PostAsync(client, "Lernen", "liest gern");
        await PostAsync(client, "Sozial", "hilft anderen");
        var response = await client.GetAsync(Api + "exportToLocal");
        Assert.Equal("transfer.fztb", response.Content.Headers.ContentDisposition!.FileName);
        var file = await response.Content.ReadAsByteArrayAsync();
        // The export is a zip with one entry per field, named like the getAll keys.
        using (var zip = new ZipArchive(new MemoryStream(file)))
            Assert.Equal(new[] { "Textbausteine-Lernen.txt", "Textbausteine-Sozial.txt" }, zip.Entries.Select(e => e.FullName).Order());

        // These changes, made after the export, decide what append and override do: one field is
        // changed and one is added.
        await PostAsync(client, "Lernen", "schreibt sauber");
        await PostAsync(client, "Neu", "neues Feld");
        var transferId = await UploadAsync(client, file);
        Assert.Equal("Success", (string)(await GetJsonAsync(client, "importManuellAppend?transferId=" + transferId))["code"]!);
        var all = await AllAsync(client);
        // Append keeps the local text first and adds the imported one after a CRLF, for example
        // "schreibt sauber" + "\r\n" + "liest gern". The local-only field Neu stays, so three
        // fields remain.
        Assert.Equal("schreibt sauber\r\nliest gern", all["Textbausteine-Lernen.txt"]);
        Assert.Equal(3, all.Count);

        // the imported file is used up
        Assert.Equal("Fail", (string)(await GetJsonAsync(client, "importManuellAppend?transferId=" + transferId))["code"]!);

        // The file must be uploaded again because the earlier transfer id is used up. Override
        // then restores exactly the exported fields and drops Neu.
        transferId = await UploadAsync(client, file);
        Assert.Equal("Success", (string)(await GetJsonAsync(client, "importManuellOverride?transferId=" + transferId))["code"]!);
        Assert.Equal(new Dictionary<string, string>
        {
            ["Textbausteine-Lernen.txt"] = "liest gern",
            ["Textbausteine-Sozial.txt"] = "hilft anderen",
        }, await AllAsync(client));
    }

    [Fact]
    public async Task OverrideWithUnknownTransferIdKeepsTheTextModules()
    {
        var client = await NewUserAsync();
        await PostAsync(client, "Lernen", "liest gern");

        // A random GUID matches no upload, so override answers Fail and must leave the stored
        // modules untouched.
        Assert.Equal("Fail", (string)(await GetJsonAsync(client, "importManuellOverride?transferId=" + Guid.NewGuid()))["code"]!);
        Assert.Equal("liest gern", (await AllAsync(client))["Textbausteine-Lernen.txt"]);
    }

    [Fact]
    public async Task TextModuleServerKeepsTheLastUploadOfTheCustomer()
    {
        var client = await NewUserAsync();
        await PostAsync(client, "Lernen", "liest gern");
        await PostAsync(client, "Sozial", "hilft anderen");
        Assert.Equal("Success", (string)(await GetJsonAsync(client, "exportToInternet"))["code"]!);

        // The customer number is read from the first getAll entry, which carries it.
        var kundennummer = (string)JArray.Parse(await client.GetStringAsync(Api + "getAll"))[0]["kundennummer"]!;
        // The lookup by customer number and the check for the signed-in user must both report an
        // upload with an origin and a non-empty time.
        foreach (var info in new[] { await GetJsonAsync(client, "getExportInfo?kundennummer=" + kundennummer), await GetJsonAsync(client, "checkImportTextbausteine") })
        {
            Assert.Equal("Success", (string)info["code"]!);
            Assert.EndsWith("@schule.test", (string)info["uploadedTbInfo"]!["uploadOrigin"]!);
            Assert.False(string.IsNullOrEmpty((string)info["uploadedTbInfo"]!["uploadTime"]));
        }

        await PostAsync(client, "Lernen", "schreibt sauber");
        await PostAsync(client, "Neu", "neues Feld");
        // Internet append and override follow the same rules as the file imports: local text first
        // with the upload appended, then an exact restore of the upload.
        Assert.Equal("Success", (string)(await GetJsonAsync(client, "importInternetAppend"))["code"]!);
        Assert.Equal("schreibt sauber\r\nliest gern", (await AllAsync(client))["Textbausteine-Lernen.txt"]);

        Assert.Equal("Success", (string)(await GetJsonAsync(client, "importInternetOverride"))["code"]!);
        Assert.Equal(new Dictionary<string, string>
        {
            ["Textbausteine-Lernen.txt"] = "liest gern",
            ["Textbausteine-Sozial.txt"] = "hilft anderen",
        }, await AllAsync(client));
    }

    [Fact]
    public async Task NothingUploadedYetIsNoDataAndOverrideKeepsTheTextModules()
    {
        var client = await NewUserAsync();
        await PostAsync(client, "Lernen", "liest gern");
        var kundennummer = (string)JArray.Parse(await client.GetStringAsync(Api + "getAll"))[0]["kundennummer"]!;

        // With nothing uploaded, both info calls answer NoData, and override answers Fail instead
        // of clearing the local modules.
        Assert.Equal("NoData", (string)(await GetJsonAsync(client, "getExportInfo?kundennummer=" + kundennummer))["code"]!);
        Assert.Equal("NoData", (string)(await GetJsonAsync(client, "checkImportTextbausteine"))["code"]!);
        Assert.Equal("Fail", (string)(await GetJsonAsync(client, "importInternetOverride"))["code"]!);
        Assert.Equal("liest gern", (await AllAsync(client))["Textbausteine-Lernen.txt"]);
    }

    [Fact]
    public async Task EmptyExportIsRefused()
    {
        var client = await NewUserAsync();

        // A user without modules gets 400 for the file export and NoData for the internet export.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync(Api + "exportToLocal")).StatusCode);
        Assert.Equal("NoData", (string)(await GetJsonAsync(client, "exportToInternet"))["code"]!);
    }

    [Fact]
    public async Task PresetVerbalAssessmentsComeFromTheShippedCatalogue()
    {
        var client = await NewUserAsync();
        // Every group must hold assessments, and the first mapping must link a named category to a
        // non-empty group.
        var katalog = JObject.Parse(await client.GetStringAsync("/api/Verbalbeurteilungen/get"));

        Assert.NotEmpty(katalog["gruppen"]!);
        Assert.All(katalog["gruppen"]!, g => Assert.NotEmpty(g["beurteilungen"]!));
        Assert.NotEmpty(katalog["kategorien"]!);
        var mapping = katalog["mappings"]![0]!;
        Assert.False(string.IsNullOrEmpty((string)mapping["kategorie"]!["bezeichnung"]));
        Assert.NotEmpty(mapping["gruppe"]!["beurteilungen"]!);
    }
}
