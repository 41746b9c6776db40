/*
 * Tests licence handling against a server whose licence and catalogue requests are refused. The
 * cases cover the SignalR download flow, reading a stored licence back as JSON, refusing unknown
 * customer numbers, the update check, and the read-only cutoff for writes. Licences come from one
 * XML text, deserialized into XmlSchullizenz and converted by the Schullizenz constructor; the
 * last test checks this same path field by field. All tests share one fixture, so count checks
 * compare before and after instead of expecting absolute numbers.
 */
using System.Net;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;
using Xunit;

namespace PriraRen.Server.Tests;

/// <summary>
/// The server with the licence-server stand-in, which refuses every request.
/// </summary>
public class LizenzServer : StubbedServer
{
    /// <summary>
    /// One client without sign-in, created once and shared by every test of the class.
    /// </summary>
    public HttpClient Client { get; }
    public LizenzServer() => Client = Factory.CreateClient();
}

public class LizenzTests : IClassFixture<LizenzServer>
{
    private readonly LizenzServer _server;

    public LizenzTests(LizenzServer server) => _server = server;

    /// <summary>
    /// {0} is the only format placeholder and takes the state name. The raw string has no other
    /// braces, so string.Format leaves the XML intact.
    /// </summary>
    private const string LicenceFile = """
        <?xml version="1.0" encoding="utf-8"?>
        <Lizenz xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
          <FormatVersion>1</FormatVersion><ContentVersion>7</ContentVersion><Kundennummer>K-77</Kundennummer>
          <Bundesland>{0}</Bundesland>
          <ZeugniskopfLizenzen>
            <ZeugniskopfLizenz>
              <Schuljahr>2024</Schuljahr><Halbjahr>1</Halbjahr><Schulname>Grundschule Am Bach</Schulname><Schulort>Bachdorf</Schulort>
              <Zeugniskopf>AQID</Zeugniskopf><Type>Lite</Type>
              <Styles><Style><Name>Zeugnistitel</Name><Font>Arial;14pt;weight=bold</Font></Style></Styles>
              <IsBilingual>true</IsBilingual>
            </ZeugniskopfLizenz>
          </ZeugniskopfLizenzen>
          <ReadOnlyRestrictedFrom>2030-08-01T13:45:00</ReadOnlyRestrictedFrom>
        </Lizenz>
        """;

    private static Schullizenz Licence(string kundennummer, DateTime? readOnlyFrom = null)
    {
        // Always deserializes with the state Saar, which the conversion maps to SL. It then
        // replaces the customer number and read-only date so each test sets its own.
        var xml = (XmlSchullizenz)new XmlSerializer(typeof(XmlSchullizenz)).Deserialize(new StringReader(string.Format(LicenceFile, "Saar")))!;
        xml.Kundennummer = kundennummer;
        xml.ReadOnlyRestrictedFrom = readOnlyFrom;
        return new Schullizenz(xml);
    }

    private int StoredLicences()
    {
        // A new scope gives a fresh database context, so the count reflects the rows the server's
        // own contexts have saved.
        using var scope = _server.Factory.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<IApplicationDbContext>().Schullizenzen.Count();
    }

    private async Task<HubConnection> DownloadHubAsync(List<string> events)
    {
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(_server.Factory.Server.BaseAddress, "signalr_download"), o =>
            {
                // The in-memory test server has no socket, so the hub connects through its handler
                // and uses long polling.
                o.HttpMessageHandlerFactory = _ => _server.Factory.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        foreach (var name in new[] { "RequestLicenceInfo", "LicenceInfoFound", "NoLicenceFound", "DownloadError" })
            hub.On(name, () => { lock (events) events.Add(name); });
        await hub.StartAsync();
        return hub;
    }

    [Fact]
    public async Task DownloadWithRefusingServerEndsInNoLicenceFound()
    {
        var before = StoredLicences();
        var events = new List<string>();
        await using var hub = await DownloadHubAsync(events);

        // The HTTP call answers 200 at once; the outcome arrives over the hub connection named by
        // its id.
        var response = await _server.Client.GetAsync($"/api/lizenz/downloadlizenz?kundennummer=K-1&connectionId={hub.ConnectionId}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Polls up to 50 times at 100 ms, about five seconds in all, until two events are in.
        for (var i = 0; i < 50 && events.Count < 2; i++)
            await Task.Delay(100);
        Assert.Equal(["RequestLicenceInfo", "NoLicenceFound"], events);
        Assert.Equal(before, StoredLicences());
    }

    [Fact]
    public async Task StoredLicenceComesBackWithItsHeaderLicencesAndStyles()
    {
        // The read-only date is today, and the response reports the licence as restricted.
        _server.Factory.AddToDatabase(Licence("K-2", DateTime.Today));

        var scope = JObject.Parse(await _server.Client.GetStringAsync("/api/lizenz/getLizenz?kundennummer=K-2"));

        var lizenz = scope["schullizenzen"]!.Single();
        Assert.Equal("SL", (string)lizenz["bundesland"]!);
        Assert.True((bool)lizenz["isReadOnlyRestricted"]!);
        var kopf = scope["zeugniskopflizenzen"]!.Single();
        Assert.True((bool)kopf["isBilingual"]!);
        var style = kopf["styles"]!.Single();
        // The font text Arial;14pt;weight=bold comes back split, with size 14 and unit pt.
        Assert.Equal(14, (double)style["fontSize"]!);
        Assert.Equal("pt", (string)style["fontSizeUnit"]!);
    }

    [Fact]
    public async Task UnknownCustomerNumberIsRefused()
    {
        var response = await _server.Client.GetAsync("/api/lizenz/getLizenz?kundennummer=K-unbekannt");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("Lizenz mit der Lizenznummer K-unbekannt nicht vorhanden", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task UpdateCheckWithRefusingCatalogueKeepsLicencesAndServer()
    {
        _server.Factory.AddToDatabase(Licence("K-3"));
        var before = StoredLicences();

        var response = await _server.Client.GetAsync("/api/update/checkForLicenseUpdate");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The refused catalogue call neither adds nor removes licences, and the health check still
        // reports Healthy.
        Assert.Equal(before, StoredLicences());
        Assert.Equal("Healthy", await _server.Client.GetStringAsync("/hc"));
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(1, false)]
    [InlineData(null, false)]
    public async Task WritesAreRefusedFromTheReadOnlyDateOn(int? daysFromToday, bool refused)
    {
        var kundennummer = "K-ro-" + Guid.NewGuid().ToString("N");
        // A read-only date of today (0 days) is refused, while a date one day ahead or no date at
        // all lets the write through.
        _server.Factory.AddToDatabase(Licence(kundennummer, daysFromToday == null ? null : DateTime.Today.AddDays(daysFromToday.Value)));
        var client = await _server.Factory.SignedInClientAsync(kundennummer);

        // The body is a JSON string whose value is [].
        var response = await client.PostAsync("/api/Textbaustein/post?feld=Bemerkungen",
            new StringContent("\"[]\"", System.Text.Encoding.UTF8, "application/json"));

        if (refused)
        {
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Lizenz schreibgeschützt", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["type"]!);
        }
        else
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }
    }

    [Theory]
    [InlineData("Saar", "SL", true)]
    [InlineData("Bayern", "", false)]
    public void LicenceFileParsesIntoWhatWouldBeStored(string bundesland, string iso, bool allowed)
    {
        var xml = (XmlSchullizenz)new XmlSerializer(typeof(XmlSchullizenz)).Deserialize(new StringReader(string.Format(LicenceFile, bundesland)))!;
        var lizenz = new Schullizenz(xml);

        Assert.Equal(iso, lizenz.Bundesland);
        // The ISO code is lowered before the lookup; Bayern maps to an empty code, which is not in
        // the list.
        Assert.Equal(allowed, FzConfig.AvalableBundeslaender.Contains(lizenz.Bundesland.ToLower()));
        Assert.Equal(("K-77", 7, new DateTime(2030, 8, 1)), (lizenz.Kundennummer, lizenz.ContentVersion, lizenz.ReadOnlyRestrictedFrom));
        var kopf = lizenz.Zeugniskopflizenzen.Single();
        Assert.Equal((2024, 1, "AQID", "Bachdorf"), (kopf.Schuljahr, kopf.Halbjahr, kopf.Zeugniskopf, kopf.Schulort));
        var style = kopf.Styles.Single();
        Assert.Equal(("Zeugnistitel", "Arial", 14d, "pt", "bold"), (style.Name, style.FontFamily, style.FontSize, style.FontSizeUnit, style.FontWeight));
    }
}
