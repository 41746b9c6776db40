/*
 * Gets school licences (Schullizenz) and keeps them in the database, and tells a SignalR client
 * about each step. A download first looks up the customer in a remote XML version list to get the
 * canonical customer number and the latest content version. From these it builds the licence file
 * URL. The licence XML is then deserialized and checked against the federal states enabled in
 * configuration. A stored licence with that customer number is updated, or a new one is added.
 * DownloadLicenseSync does this within the call and returns the licence. DownloadLicense starts a
 * WebClient download and leaves parsing, saving and client notification to the event handlers.
 */
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Hubs;
using PriraRen.Server.License;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace PriraRen.Server.Lizenz;

public class LizenzService
{
    /// <summary>
    /// Travels as the WebClient user state, so each event handler can find the SignalR connection
    /// to notify; the handlers read only ConnectionId.
    /// </summary>
    public class DownloadArgs
    {
        public string TmpFileName { get; set; } = string.Empty;
        public string LicFileRoot { get; set; } = string.Empty;
        public string ConnectionId { get; set; } = string.Empty;
    }

    private readonly IHubContext<DownloadHub> _hubContext;
    /// <summary>
    /// Used by the request-time paths; the download completion handler opens its own context
    /// instead.
    /// </summary>
    private readonly IApplicationDbContext _context;
    private readonly ILogger<LizenzService> _logger;

    public LizenzService(IHubContext<DownloadHub> hubContext, IApplicationDbContext context, ILogger<LizenzService> logger)
    {
        _hubContext = hubContext;
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Returns the stored licence with its Zeugniskopflizenzen if one exists. Otherwise it
    /// downloads and saves the licence through DownloadLicenseSync, which throws if the customer is
    /// unknown upstream or the state is not enabled.
    /// </summary>
    public async Task<Schullizenz> GetLicense(string kundennummer)
    {
        Schullizenz? licenz = _context.Schullizenzen
            .Include(sl => sl.Zeugniskopflizenzen)
            .FirstOrDefault(sl => sl.Kundennummer == kundennummer);
        if (licenz == null)
        {
            Schullizenz lic = await DownloadLicenseSync(kundennummer, "");
            licenz = lic;
        }

        return licenz;
    }

    /// <summary>
    /// Any failure, whether network or malformed XML, is logged and gives an empty list, so callers
    /// cannot tell a failed fetch from an empty list.
    /// </summary>
    public async Task<List<LicenseVersionInfo>> GetLicenseVersionInfos()
    {
        List<LicenseVersionInfo> licenseInfos = new();
        try
        {
            string url = FzConfig.VersionInfoUrl;
            ProductVersionInfo? verionInfo = new();
            string xmlString = await HttpService.Instance.HttpClient.GetStringAsync(url);
            using (TextReader? reader = new StringReader(xmlString))
            {
                XmlSerializer deserializer = new(typeof(ProductVersionInfo));
                verionInfo = deserializer.Deserialize(reader) as ProductVersionInfo;
                // If the root does not deserialize as ProductVersionInfo, the cast gives null and
                // the empty list is kept.
                if (verionInfo != null) licenseInfos = verionInfo.LicenseInfos;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Konnte Lizenzinformationen nicht abrufen: " + ex.Message);
        }

        return licenseInfos;
    }

    /// <summary>
    /// Fetches the full list again on every call and matches the customer number
    /// case-insensitively, so "abc1" finds "ABC1". The result is null when there is no match or the
    /// fetch failed.
    /// </summary>
    public async Task<LicenseVersionInfo?> GetLicenseVersionInfo(string kundennummer)
    {
        List<LicenseVersionInfo> licenseInfos = new();
        try
        {
            string url = FzConfig.VersionInfoUrl;
            ProductVersionInfo? verionInfo = new();
            string xmlString = await HttpService.Instance.HttpClient.GetStringAsync(url);
            using (TextReader? reader = new StringReader(xmlString))
            {
                XmlSerializer deserializer = new(typeof(ProductVersionInfo));
                verionInfo = deserializer.Deserialize(reader) as ProductVersionInfo;
                if (verionInfo != null) licenseInfos = verionInfo.LicenseInfos;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Konnte Lizenzinformationen nicht abrufen: " + ex.Message);
        }

        return licenseInfos.FirstOrDefault(l => l.Kundennummer.ToLower() == kundennummer.ToLower());
    }

    /// <summary>
    /// Sends the client RequestLicenceInfo and then either LicenceInfoFound or NoLicenceFound. On
    /// NoLicenceFound it stops without downloading.
    /// </summary>
    public async Task DownloadLicense(string lizenznummer, string connectionId)
    {
        string licFileRoot = lizenznummer;
        int? contentVersion = null;

        await _hubContext.Clients.Client(connectionId).SendAsync("RequestLicenceInfo");
        LicenseVersionInfo? licVerInfo = await GetLicenseVersionInfo(lizenznummer);
        if (licVerInfo != null)
        {
            await _hubContext.Clients.Client(connectionId).SendAsync("LicenceInfoFound");
            // The spelling from the version list, not the caller's input, names the licence file.
            licFileRoot = licVerInfo.Kundennummer;
            contentVersion = licVerInfo.LatestContentVersion;
        }
        else
        {
            await _hubContext.Clients.Client(connectionId).SendAsync("NoLicenceFound");
            return;
        }

        WebClient client = new();
        string tmpFileName = Path.GetTempFileName();
        // Umlauts and ß are transliterated before formatting, so "Müller" becomes "Mueller" and
        // "Straße" becomes "StraSSe". The root fills the first placeholder and the content version
        // the second; a null version formats as an empty string.
        Uri uri = new(
            string.Format(FzConfig.LizenzDlUrl,
                licFileRoot
                .Replace("ü", "ue")
                .Replace("ä", "ae")
                .Replace("ö", "oe")
                .Replace("Ü", "UE")
                .Replace("Ä", "AE")
                .Replace("Ö", "OE")
                .Replace("ß", "SS"), contentVersion));

        DownloadArgs args = new DownloadArgs { LicFileRoot = licFileRoot, TmpFileName = tmpFileName, ConnectionId = connectionId };

        // Returns as soon as the download starts. Progress, completion and errors reach the client
        // only through the two handlers.
        client.DownloadDataAsync(uri, args);
        client.DownloadProgressChanged += DownloadProgressChanged;
        client.DownloadDataCompleted += DownloadCompleted;
    }

    /// <summary>
    /// Works like DownloadLicense up to the lookup but throws ClientException for an unknown
    /// customer. It downloads within the call, stores the licence and returns it.
    /// </summary>
    public async Task<Schullizenz> DownloadLicenseSync(string lizenznummer, string connectionId)
    {
        string licFileRoot = lizenznummer;
        int? contentVersion = null;


        await _hubContext.Clients.Client(connectionId).SendAsync("RequestLicenceInfo");
        LicenseVersionInfo? licVerInfo = await GetLicenseVersionInfo(lizenznummer);
        if (licVerInfo != null)
        {
            await _hubContext.Clients.Client(connectionId).SendAsync("LicenceInfoFound");
            licFileRoot = licVerInfo.Kundennummer;
            contentVersion = licVerInfo.LatestContentVersion;
        }
        else
        {
            // Error: Lizenznummer nicht verfügbar:
            throw new ClientException($"Lizenz mit der Lizenznummer {lizenznummer} nicht vorhanden");
        }

        string tmpFileName = Path.GetTempFileName();
        Uri uri = new(
            string.Format(FzConfig.LizenzDlUrl,
                licFileRoot
                .Replace("ü", "ue")
                .Replace("ä", "ae")
                .Replace("ö", "oe")
                .Replace("Ü", "UE")
                .Replace("Ä", "AE")
                .Replace("Ö", "OE")
                .Replace("ß", "SS"), contentVersion));

        byte[] result;
        // The whole licence file is read into memory before it is deserialized.
        byte[] fileData = await HttpService.Instance.HttpClient.GetByteArrayAsync(uri);
        result = fileData;

        using (MemoryStream memoryStream = new(result))
        {
            using (TextReader reader = new StreamReader(memoryStream))
            {
                XmlSerializer deserializer = new(typeof(XmlSchullizenz));
                XmlSchullizenz? obj = deserializer.Deserialize(reader) as XmlSchullizenz;
                if (obj == null)
                {
                    throw new InvalidCastException($"Lizenz {lizenznummer} nicht lesbar");
                }

                // Builds the entity from the XML object; the state check below uses its
                // Bundesland.
                Schullizenz dbLizenz = new Schullizenz(obj);
                // wenn Lizenz für das Land freigegeben
                if (FzConfig.AvalableBundeslaender.Contains(dbLizenz.Bundesland.ToLower()))
                {
                    // Upsert keyed on Kundennummer. An existing record keeps its identity and gets
                    // Bundesland, ContentVersion and ReadOnlyRestrictedFrom copied over.
                    Schullizenz? vorhandeneLizenz = _context.Schullizenzen.Where(lic => lic.Kundennummer == dbLizenz.Kundennummer).FirstOrDefault();
                    if (vorhandeneLizenz != null)
                    {
                        vorhandeneLizenz.Bundesland = dbLizenz.Bundesland;
                        vorhandeneLizenz.ContentVersion = dbLizenz.ContentVersion;
                        vorhandeneLizenz.ReadOnlyRestrictedFrom = dbLizenz.ReadOnlyRestrictedFrom;
                        // The existing header licences are replaced as a whole: the old ones are
                        // marked for removal and the downloaded ones are added to the same
                        // collection.
                        _context.RemoveRange(vorhandeneLizenz.Zeugniskopflizenzen);
                        foreach (Zeugniskopflizenz zeugnisLic in dbLizenz.Zeugniskopflizenzen)
                        {
                            vorhandeneLizenz.Zeugniskopflizenzen.Add(zeugnisLic);
                        }
                        _context.Update(vorhandeneLizenz);
                    }
                    else
                    {
                        _context.Add(dbLizenz);
                    }
                    // One SaveChanges writes the removals, the additions and the update or insert
                    // together.
                    _context.SaveChanges();
                }
                else
                {
                    // Lizenz für das Bundesland nicht freigegeben
                    throw new InvalidDataException($"Lizenz {lizenznummer} nicht erlaubt");
                }

                // On the update path this is the newly built object, not the tracked entity that
                // was saved.
                return dbLizenz;
            }
        }
    }

    /// <summary>
    /// Runs when the WebClient finishes. Nothing happens when no user state is attached. Every
    /// outcome goes to the client as DownloadComplete, FzEvoNotAvailableForBuLa or DownloadError.
    /// </summary>
    private void DownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
    {
        if (e.UserState != null)
        {
            DownloadArgs args = (DownloadArgs)e.UserState;
            string connectionId = args.ConnectionId;

            try
            {
                // Reading e.Result throws when the download failed or was cancelled; the catch
                // below reports that to the client as DownloadError.
                using (MemoryStream memoryStream = new(e.Result))
                {
                    using (TextReader reader = new StreamReader(memoryStream))
                    {
                        XmlSerializer deserializer = new(typeof(XmlSchullizenz));
                        XmlSchullizenz? obj = deserializer.Deserialize(reader) as XmlSchullizenz;
                        if (obj == null)
                        {
                            throw new InvalidCastException($"Lizenz nicht lesbar");
                        }

                        Schullizenz dbLizenz = new Schullizenz(obj);
                        // wenn Lizenz für das Land freigegeben
                        if (FzConfig.AvalableBundeslaender.Contains(dbLizenz.Bundesland.ToLower()))
                        {
                            // A fresh context from the factory is used here, because the handler
                            // runs outside the request that started the download.
                            using (IApplicationDbContext context = PriraRen.Data.ContentModel.ContentContextFactory.CreateDbContext(QuerySplittingBehavior.SplitQuery))
                            {
                                // All saves for this licence share one transaction;
                                // CommitTransaction is reached only when every SaveChanges before
                                // it succeeded.
                                context.Database.BeginTransaction();
                                Schullizenz? vorhandeneLizenz = context.Schullizenzen.Include(s => s.Zeugniskopflizenzen).Where(lic => lic.Kundennummer == dbLizenz.Kundennummer).FirstOrDefault();
                                if (vorhandeneLizenz != null)
                                {
                                    vorhandeneLizenz.Bundesland = dbLizenz.Bundesland;
                                    vorhandeneLizenz.ContentVersion = dbLizenz.ContentVersion;
                                    vorhandeneLizenz.ReadOnlyRestrictedFrom = dbLizenz.ReadOnlyRestrictedFrom;
                                    context.RemoveRange(vorhandeneLizenz.Zeugniskopflizenzen);
                                    // Saves the deletion of the old header licences before the new
                                    // ones are added to the collection.
                                    context.SaveChanges();
                                    foreach (Zeugniskopflizenz zeugnisLic in dbLizenz.Zeugniskopflizenzen)
                                    {
                                        vorhandeneLizenz.Zeugniskopflizenzen.Add(zeugnisLic);
                                    }
                                    context.Update(vorhandeneLizenz);
                                    context.SaveChanges();
                                }
                                else
                                {
                                    context.Add(dbLizenz);
                                    context.SaveChanges();
                                }
                                context.Database.CommitTransaction();
                            }
                            // Sent only after the commit. If the licence's state is not enabled,
                            // nothing is stored and the other message is sent.
                            _hubContext.Clients.Client(connectionId).SendAsync("DownloadComplete");
                        }
                        else
                        {
                            _hubContext.Clients.Client(connectionId).SendAsync("FzEvoNotAvailableForBuLa");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse, cast and database errors all end here; their message text goes to the
                // client unchanged.
                _logger.LogError(ex, "Lizenzdownload fehlgeschlagen: " + ex.Message);
                _hubContext.Clients.Client(connectionId).SendAsync("DownloadError", ex.Message);
            }
        }
    }

    /// <summary>
    /// Forwards the WebClient percentage (0 to 100) to the connection held in the user state.
    /// </summary>
    private void DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
    {
        if (e.UserState != null)
        {
            DownloadArgs args = (DownloadArgs)e.UserState;
            string connectionId = args.ConnectionId;

            _hubContext.Clients.Client(connectionId).SendAsync("DownloadProgressChanged", e.ProgressPercentage);
        }
    }
}
