/*
 * Keeps per-user rasters (subjects, their areas and each area's item list) in step with a remote
 * store that is reached through configured download, check and upload URLs. LoadRaster builds a
 * raster from the KPMapping area list for a Bundesland, either as an empty skeleton or filled from
 * CSV downloads. The stored BenutzerKPRaster row, keyed by Klassenstufe, owner id and
 * Kundennummer, is created, merged or replaced from that raster by LoadLocalRaster,
 * DownloadRaster, LoadMergeRaster and SaveRaster. Area versions carry the sync state: UploadRaster
 * compares them with the server's version list to decide, area by area, whether to upload, to
 * report a newer server copy or to do nothing. RLP rasters go straight from the server into a
 * Zeugnissatz and have no column headers; other states go through the stored row, whose Version
 * and HeadersVersion decide in ApplyRaster and CheckForRasterUpdate whether the Zeugnissatz copy
 * is outdated.
 */
using CsvHelper;
using CsvHelper.Configuration;
using PriraRen.Data.ContentModel;
using PriraRen.DataXml;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Service;
using PriraRen.Server.Transfer.Export;
using PriraRen.Server.Jahrgang.Weiterfuehren;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using PriraRen.Server.Config;
using Microsoft.AspNetCore.Http;

namespace PriraRen.Server.Koennensprofil;

public class KoennensprofilService(ILogger<KoennensprofilService> logger, IApplicationDbContext context)
{
    private readonly ILogger<KoennensprofilService> _logger = logger;
    private readonly IApplicationDbContext _context = context;

    /// <summary>
    /// First throws when no Schullizenz has this Kundennummer, so callers get an exception rather
    /// than null.
    /// </summary>
    public Schullizenz GetLizenz(string kundennummer)
    {
        return _context.Schullizenzen.First(s => s.Kundennummer == kundennummer);
    }

    /// <summary>
    /// Resolves the Zeugnissatz by id, where First throws when none matches, and defers to the
    /// overloads that end in a full server download for its Klassenstufe code.
    /// </summary>
    public async Task<KPRaster> LoadRaster(Benutzer user, string bundesland, string kundennummer, Guid idZeugnissatz)
    {
        var zeugnissatz = _context.Zeugnissaetze.First(z => z.Id == idZeugnissatz);
        return await LoadRaster(user, bundesland, kundennummer, zeugnissatz);
    }

    public async Task<KPRaster> LoadRaster(Benutzer user, string bundesland, string kundennummer, ZeugnissatzContainer zeugnissatz)
    {
        return await LoadRaster(user, bundesland, kundennummer, zeugnissatz.GetKlassenstufeCode());
    }

    public async Task<BenutzerKPRaster> LoadLocalRaster(Benutzer user, Schullizenz schullizenz, string klassenstufe)
    {
        return await LoadLocalRaster(user, schullizenz.Bundesland, schullizenz.Kundennummer, klassenstufe);
    }

    /// <summary>
    /// Returns the caller's stored raster for this Klassenstufe and Kundennummer, creating or
    /// extending it from a skeleton built with loadFromServer false, so no area items are
    /// downloaded here. A new row takes the skeleton as it is and is saved at once. An existing row
    /// keeps all of its subjects, areas, items and versions; only subjects or areas whose key is in
    /// the skeleton but missing from the stored raster are appended.
    /// </summary>
    public async Task<BenutzerKPRaster> LoadLocalRaster(Benutzer user, string bundesland, string kundennummer, string klassenstufe)
    {
        var raster = _context.BenutzerKPRasters.FirstOrDefault(r => r.Klassenstufe == klassenstufe && r.BesitzerId == user.Id && r.Kundennummer == kundennummer);
        if (raster == null)
        {
            var kpRaster = await LoadRaster(user, bundesland, kundennummer, klassenstufe, false);
            raster = new BenutzerKPRaster(user)
            {
                Klassenstufe = klassenstufe,
                Kundennummer = kundennummer,
                Raster = kpRaster,
                LastUpdate = DateTimeOffset.Now
            };
            _context.Add(raster);
            _context.SaveChanges();
        }
        else
        {
            // Merge is by key only. For example, a stored subject D with area A, merged with a
            // skeleton holding D with A and B plus subject M, ends with D holding A and B and with
            // M added, while A keeps its stored items. LastUpdate is left as stored.
            var newRaster = await LoadRaster(user, bundesland, kundennummer, klassenstufe, false);

            var fachListe = raster.Raster.Faecher;
            foreach (var fach in newRaster.Faecher)
            {
                var f = fachListe.FirstOrDefault(f => f.Key == fach.Key);
                if (f == null)
                {
                    // neues Fach
                    fachListe.Add(fach);
                }
                else
                {
                    // altes Fach
                    foreach (var bereich in fach.Bereiche)
                    {
                        var b = f.Bereiche.FirstOrDefault(b => b.Key == bereich.Key);
                        if (b == null)
                        {
                            f.Bereiche.Add(bereich);
                        }
                    }
                }
            }
            _context.SaveChanges();
        }

        return raster;
    }

    /// <summary>
    /// Loads the Jahrgang together with its Zeugnissaetze through Include and downloads for the
    /// Klassenstufe code of GetCurrentZeugnissatz; First throws for an unknown or null id.
    /// </summary>
    public async Task<BenutzerKPRaster> DownloadRaster(Benutzer user, Guid? idJahrgang)
    {
        var jahrgang = _context.Jahrgaenge.Include(j => j.Zeugnissaetze).First(j => j.Id == idJahrgang);
        return await DownloadRaster(user, jahrgang.Bundesland, jahrgang.Kundennummer, jahrgang.GetCurrentZeugnissatz().GetKlassenstufeCode());
    }

    /// <summary>
    /// Replaces the stored raster with one fully downloaded from the server, so any local edits
    /// held in the row are dropped; LoadMergeRaster is the path that carries them over. A missing
    /// row is first inserted and saved.
    /// </summary>
    public async Task<BenutzerKPRaster> DownloadRaster(Benutzer user, string bundesland, string kundennummer, string klassenstufe)
    {
        var dbRaster = _context.BenutzerKPRasters.FirstOrDefault(r => r.Klassenstufe == klassenstufe && r.BesitzerId == user.Id && r.Kundennummer == kundennummer);
        // The download runs before the row is touched. A failed request (HttpRequestException is
        // let through by LoadKPItems) therefore leaves the stored raster as it was.
        var raster = await LoadRaster(user, bundesland, kundennummer, klassenstufe, true);
        if (dbRaster == null)
        {
            dbRaster = new BenutzerKPRaster(user)
            {
                Klassenstufe = klassenstufe,
                Raster = raster,
                LastUpdate = DateTimeOffset.Now,
                Kundennummer = kundennummer
            };
            _context.Add(dbRaster);
            _context.SaveChanges();
        }
        dbRaster.Raster = raster;

        // Only non-RLP rasters carry column headers. They are reloaded from the ColumnHeader file,
        // HeadersVersion takes the downloaded version, and Version gets a fresh GUID, so
        // ApplyRaster and CheckForRasterUpdate see any Zeugnissatz copy as different. For RLP,
        // headers and Version stay as LoadRaster returned them.
        if (bundesland.ToLower() != BundeslandType.RLP.Iso.ToLower())
        {
            // Guards a null header list so that Clear and AddRange have a list to work on.
            dbRaster.Raster.Headers ??= [];
            dbRaster.Raster.Headers.Clear();
            var headercol = await LoadHeader(user, bundesland, klassenstufe);
            dbRaster.Raster.Headers.AddRange(headercol.Headers);
            dbRaster.Raster.HeadersVersion = headercol.Version;
            dbRaster.Raster.Version = Guid.NewGuid().ToString();
        }
        // Setting the state to Modified makes EF Core treat every property of the row as changed,
        // so the replaced raster is written.
        _context.Entry(dbRaster).State = EntityState.Modified;
        _context.SaveChanges();
        return dbRaster;
    }

    /// <summary>
    /// Headers is empty when the file lacked the version prefix or could not be read. Version is
    /// null when there was no prefix, when the number was unparsable or when it was -1.
    /// </summary>
    public record struct LoadHeaderResult(List<string> Headers, int? Version);

    /// <summary>
    /// Downloads the ColumnHeader file of the published set for the caller's own Kundennummer,
    /// taken from user rather than from a parameter. The text must start with "version:N|": N
    /// becomes Version and the rest is deserialized into a KPColumnDefinition. For example,
    /// "version:7|…" gives Version 7, while text without the prefix yields no headers at all.
    /// </summary>
    private async Task<LoadHeaderResult> LoadHeader(Benutzer user, string bundesland, string klassenstufe)
    {
        var result = new LoadHeaderResult();
        var headers = new List<string>();
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = x => Console.WriteLine($"Bad data: |||{x.RawRecord} === {x.Field}|||"),
            IgnoreBlankLines = true,
            Quote = '"',
            TrimOptions = TrimOptions.Trim
        };

        // The URL format string is filled in this order: function, Kundennummer, area name,
        // Klassenstufe and the Bundesland ShortCut.
        var url = FzConfig.KoennensprofilDlUrl;
        var uri = new Uri(string.Format(
            url,
            "published",
            user.Kundennummer,
            "ColumnHeader",
            klassenstufe,
            BundeslandType.Parse(bundesland).ShortCut
        ));
        // The host of the built URI must be listed in AllowedUrls; otherwise
        // BadHttpRequestException is thrown before any request is made.
        if (!FzConfig.AllowedUrls.Contains(uri.Host))
        {
            throw new BadHttpRequestException("Nicht erlaubte Url: " + uri);
        }
        try
        {
            var downloadedFileContent = await HttpService.Instance.HttpClient.GetStringAsync(uri);
            var csvText = downloadedFileContent;
            result.Version = null;
            if (downloadedFileContent.StartsWith("version:"))
            {
                try
                {
                    // The version text lies between the first ':' and the first '|'. Without any
                    // '|' the length is negative and Substring throws; the empty catch then leaves
                    // Version null and csvText as the whole download. If only the number fails to
                    // parse, csvText has already been cut after the '|'.
                    var versionText = downloadedFileContent.Substring(
                        downloadedFileContent.IndexOf(':') + 1,
                        downloadedFileContent.IndexOf('|') - downloadedFileContent.IndexOf(':') - 1
                    );
                    csvText = csvText.Substring(csvText.IndexOf('|') + 1);
                    result.Version = int.Parse(versionText);
                    // A version of -1 from the server is stored as null, the same as no version.
                    if (result.Version == -1) result.Version = null;
                }
                catch (Exception)
                {
                }
                // An empty body after the prefix gives a default KPColumnDefinition instead of
                // calling Deserialize on empty text.
                var headerDefinition = string.IsNullOrEmpty(csvText) ? new KPColumnDefinition() : KPColumnDefinition.Deserialize(csvText);
                if (headerDefinition != null)
                {
                    headers = headerDefinition.Headers;
                }
            }
        }
        // A failed download is not taken for an empty header list: DownloadRaster would store it.
        catch (Exception e) when (e is not HttpRequestException and not TaskCanceledException)
        {
        }
        result.Headers = headers;
        return result;
    }

    /// <summary>
    /// Builds a raster for the Bundesland from the KPMapping subject and area list. RLP areas
    /// depend on the Klassenstufe, Hessen, BW and NDS use fixed lists, and any other Bundesland
    /// leaves the list empty, which gives a raster with no subjects. With loadFromServer, each
    /// area's items and version are downloaded; without it, every area is an empty skeleton with
    /// Version null.
    /// </summary>
    public async Task<KPRaster> LoadRaster(Benutzer user, string bundesland, string kundennummer, string klassenstufe, bool loadFromServer = true)
    {
        var raster = new KPRaster();
        IEnumerable<AvailableKpiBereich> kpiFaecher = new List<AvailableKpiBereich>();
        // bula is upper-cased once and then used for the case comparisons, for the area-name
        // mapping and for the downloads.
        var bula = bundesland.ToUpper();
        switch (bula)
        {
            case var iso when iso == BundeslandType.RLP.Iso:
                kpiFaecher = KPMapping.GetRlpKpBereiche(klassenstufe);
                break;

            case var iso when iso == BundeslandType.Hessen.Iso:
                kpiFaecher = KPMapping.GetHeKpBereiche();
                break;

            case var iso when iso == BundeslandType.BW.Iso:
                kpiFaecher = KPMapping.GetBwKpBereiche();
                break;

            case var iso when iso == BundeslandType.NDS.Iso:
                kpiFaecher = KPMapping.GetNdsKpBereiche();
                break;
        }
        // Subjects and areas load concurrently and are gathered in ConcurrentBags, so their order
        // in the result does not follow the mapping and every Index is 0. The code in this class
        // finds them by Key.
        ConcurrentBag<KPFach> faecher = [];
        await Parallel.ForEachAsync(kpiFaecher.ToList(), async (fach, token) =>
        {
            var kpFach = new KPFach
            {
                Key = fach.Key,
                Index = 0
            };
            var bereiche = new ConcurrentBag<KPBereich>();

            await Parallel.ForEachAsync(fach.Bereiche.ToList(), async (bereich, a) =>
            {
                var kpBereich = new KPBereich
                {
                    Index = 0,
                    Key = bereich,
                };
                // A null area stands for a subject without sub-areas and uses the subject key
                // alone; otherwise "Fach_Bereich" is built before NewToOldKPBereich maps it to the
                // name put into the download URL.
                var fachBereich = bereich == null ? fach.Key : fach.Key + "_" + bereich;
                var key = KPMapping.NewToOldKPBereich(fachBereich, bula);

                if (loadFromServer)
                {
                    var kpItemsResult = await LoadKPItems(kundennummer, key, klassenstufe, bula);
                    kpBereich.Items ??= [];
                    kpBereich.Items.AddRange(kpItemsResult.KpItems);
                    kpBereich.Version = kpItemsResult.Version;
                }
                else
                {
                    kpBereich.Version = null;
                }
                bereiche.Add(kpBereich);
            });

            kpFach.Bereiche = bereiche.ToList();
            faecher.Add(kpFach);
        });

        raster.Faecher = faecher.ToList();

        return raster;
    }

    public record struct LoadKPItemsResult(List<KPItem> KpItems, int? Version);

    /// <summary>
    /// Downloads one area's CSV for the given function ("published", "common" or "eigene" in this
    /// class) and parses it into KPItem records. Fields use ';' as delimiter and are trimmed; there
    /// is no header row, blank lines are skipped and missing fields are tolerated. Unlike
    /// LoadHeader, the items are parsed whether or not the "version:" prefix is present; without
    /// the prefix the whole text is parsed and Version stays null.
    /// </summary>
    public async Task<LoadKPItemsResult> LoadKPItems(string kundennummer, string key, string klassenstufe, string bundesland, string funktion = "published")
    {
        List<KPItem> kpItems = [];
        LoadKPItemsResult result = new();

        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = x => Console.WriteLine($"Bad data: |||{x.RawRecord} === {x.Field}|||"),
            IgnoreBlankLines = true,
            Quote = '"',
            TrimOptions = TrimOptions.Trim
        };
        var url = FzConfig.KoennensprofilDlUrl;
        var uri = new Uri(string.Format(
            url,
            funktion,
            kundennummer,
            key,
            klassenstufe,
            BundeslandType.Parse(bundesland).ShortCut
        ));
        if (!FzConfig.AllowedUrls.Contains(uri.Host))
        {
            throw new BadHttpRequestException("Nicht erlaubte Url: " + uri);
        }
        try
        {
            var downloadedFileContent = await HttpService.Instance.HttpClient.GetStringAsync(uri);

            var csvText = downloadedFileContent;
            result.Version = null;
            if (downloadedFileContent.StartsWith("version:"))
            {
                try
                {
                    var versionText = downloadedFileContent.Substring(
                        downloadedFileContent.IndexOf(':') + 1,
                        downloadedFileContent.IndexOf('|') - downloadedFileContent.IndexOf(':') - 1
                    );
                    csvText = csvText.Substring(csvText.IndexOf('|') + 1);
                    result.Version = int.Parse(versionText);
                    if (result.Version == -1) result.Version = null;
                }
                catch (Exception)
                {
                }
            }
            // BadDataFound writes the raw record to the console instead of throwing.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(csvText));
            using var reader = new StreamReader(stream);
            using var csv = new CsvReader(reader, config);

            Console.WriteLine("bereich: " + key);
            // GetRecords is lazy, so the collection expression forces reading while reader and csv
            // are still open.
            kpItems = [.. csv.GetRecords<KPItem>()];
        }
        // A failed download is not taken for an empty area: the callers would store it over the raster.
        catch (Exception e) when (e is not HttpRequestException and not TaskCanceledException)
        {
        }
        result.KpItems = kpItems;
        return await Task.FromResult(result);
    }


    /// <summary>
    /// Looks up the matching area in another raster, first by subject key and then by area key. Any
    /// missing level gives null, which LoadMergeRaster takes as no local copy.
    /// </summary>
    private KPBereich? FindBereich(KPRaster? raster, KPFach fach, KPBereich bereich)
    {
        if (raster == null) return null;
        var kpFaecher = raster.Faecher;
        if (kpFaecher == null) return null;
        var kpFach = kpFaecher.ToList().FirstOrDefault(f => f.Key == fach.Key);
        if (kpFach == null) return null;
        var kpBereiche = kpFach.Bereiche;
        if (kpBereiche == null) return null;
        return kpBereiche.FirstOrDefault(b => b.Key == bereich.Key);
    }


    /// <summary>
    /// The same null-tolerant lookup, stopping at the subject.
    /// </summary>
    private KPFach? FindFach(KPRaster? raster, KPFach fach)
    {
        if (raster == null) return null;
        var kpFaecher = raster.Faecher;
        if (kpFaecher == null) return null;
        return kpFaecher.ToList().FirstOrDefault(f => f.Key == fach.Key);
    }



    /// <summary>
    /// Uploads the areas of a client-sent raster whose version state calls for it and reports one
    /// result per area, plus one for the headers outside RLP when they are sent. A negative version
    /// whose magnitude equals the server version counts as not uploaded and is sent. A negative
    /// version of another magnitude is reported as ServerResultNewer, unless overwrite is set, in
    /// which case it is sent anyway. An area the server does not list is sent when it holds items.
    /// </summary>
    public async Task<List<UpdateRasterBereichResult>> UploadRaster(Benutzer user, string bundesland, BenutzerKPRaster raster, bool overwrite = false)
    {
        var result = new List<UpdateRasterBereichResult>();
        // All comparisons below use this one snapshot of the published versions.
        var versionen = await GetVersionen(user, bundesland, raster.Klassenstufe, "published");
        raster.Raster.Faecher.ForEach(fach =>
        {
            fach.Bereiche.ToList().ForEach(bereich =>
            {
                var bereichKey = bereich.Key == null ? fach.Key : fach.Key + "_" + bereich.Key;
                var key = KPMapping.NewToOldKPBereich(bereichKey, bundesland.ToUpper());
                var v = versionen.ToList().FirstOrDefault(v => v.Bereich == key);
                // Worked cases: local -5 against server 6 gives true, and local -5 against server
                // 5 gives false. A null or non-negative local version always gives false, because
                // the lifted comparison with 0 is false. Local -5 with no server entry gives true.
                var anpassung = bereich.Version < 0 && bereich.Version * -1 != v?.Version;
                // The pairing of -999999999 with a server version of 0 is exempted from anpassung
                // and counted as not uploaded just below, so it is sent rather than reported.
                if (bereich.Version == -999999999 && v != null && v.Version == 0)
                {
                    anpassung = false; // Änderung wird doch nachher ausgeführt
                }
                var notUploaded = bereich.Version < 0 && (bereich.Version * -1 == v?.Version || (bereich.Version == -999999999 && v != null && v.Version == 0));

                // Examples: local 5 against server 5 gives NothingToDo, and local -5 against
                // server 6 without overwrite gives ServerResultNewer. A local null version with
                // items and no server entry goes on to UploadItem, as does local -5 with no server
                // entry.
                if (!notUploaded && (v != null || !(bereich.Items?.Count > 0)))
                {
                    if (!anpassung || !overwrite)
                    {
                        //keine Änderung
                        if (anpassung)
                        {
                            var mergeResult = new UpdateRasterBereichResult()
                            {
                                Version = bereich.Version,
                                ServerVersion = v?.Version,
                                Result = UpdateRasterResultCode.ServerResultNewer,
                                Bereich = bereichKey ?? ""
                            };
                            result.Add(mergeResult);
                        }
                        else
                        {
                            var mergeResult = new UpdateRasterBereichResult()
                            {
                                Version = bereich.Version,
                                ServerVersion = v?.Version,
                                Result = UpdateRasterResultCode.NothingToDo,
                                Bereich = bereichKey ?? ""
                            };
                            result.Add(mergeResult);
                        }
                        // return only leaves this area's lambda, and ForEach goes on with the next
                        // area.
                        return;
                    }
                }
                // overwrite is passed as overwrite && anpassung, so UploadItem starts from
                // Overwriting only when a differing server copy is being replaced. Every other
                // upload starts from NotFoundOnServer.
                var itemResult = UploadItem(bereich, v, key, raster, user, bundesland, raster.Kundennummer, overwrite && anpassung);
                if (itemResult != null)
                {
                    itemResult.Bereich = bereichKey ?? "";
                    result.Add(itemResult);
                }
            });
        });

        // Headers follow the same version rules under the fixed name ColumnHeader. They are also
        // sent whenever the server list has no ColumnHeader entry.
        if (bundesland.ToLower() != BundeslandType.RLP.Iso.ToLower())
        {

            var v = versionen.AsEnumerable().FirstOrDefault(v => v.Bereich == "ColumnHeader");
            var anpassung = raster.Raster.HeadersVersion < 0 && raster.Raster.HeadersVersion * -1 != v?.Version;
            if (raster.Raster.HeadersVersion == -999999999 && v?.Version == 0)
            {
                anpassung = false; // Änderung wird doch nachher ausgeführt
            }

            var notUploaded = raster.Raster.HeadersVersion < 0 && (raster.Raster.HeadersVersion * -1 == v?.Version || (raster.Raster.HeadersVersion == -999999999 && v != null && v.Version == 0));
            if (notUploaded || v == null || (anpassung && overwrite))
            {
                var mergeResult = new UpdateRasterBereichResult()
                {
                    Bereich = "Kopfbereich"
                };
                // The header file is sent under the caller's own Kundennummer, while area uploads
                // use raster.Kundennummer.
                NameValueCollection values = new()
                {
                    { "kundennr", user.Kundennummer },
                    { "bereichsname", "ColumnHeader" },
                    { "bundesland", BundeslandType.Parse(bundesland).ShortCut },
                    { "klassenstufe", raster.Klassenstufe },
                    { "upload-origin", user.Benutzername }
                };
                var header = new KPColumnDefinition([.. raster.Raster.Headers]);
                var serializedHeader = header.Serialize();

                var strm = new MemoryStream(Encoding.UTF8.GetBytes(serializedHeader));

                var response = HttpUploader.HttpUploadStream(
                    FzConfig.KoennensprofilUploadUrl,
                    strm,
                    "ColumnHeader.tmp",
                    "kpfile",
                    "application/octet-stream", values);
                // A null response counts as failure. On success, HeadersVersion is negated and
                // raised by one, so -3 becomes 4, and a null HeadersVersion stays null.
                if (response != null)
                {
                    raster.UploadTime = DateTimeOffset.Now;

                    raster.Raster.HeadersVersion = raster.Raster.HeadersVersion * -1 + 1;

                    _context.SaveChanges();
                    mergeResult.Result = UpdateRasterResultCode.Updated;
                }
                else
                {
                    if (overwrite)
                    {
                        mergeResult.Result = UpdateRasterResultCode.ServerError;
                    }
                    else
                    {
                        mergeResult.Result = UpdateRasterResultCode.ServerErrorNotOverwriting;
                    }
                }
                result.Add(mergeResult);
            }
        }
        // The raster came with the request and is not tracked: its stored row takes the new versions
        // and upload time.
        var stored = _context.BenutzerKPRasters.FirstOrDefault(r => r.Klassenstufe == raster.Klassenstufe && r.BesitzerId == user.Id && r.Kundennummer == raster.Kundennummer);
        if (stored != null)
        {
            stored.Raster = raster.Raster;
            stored.UploadTime = raster.UploadTime;
            _context.Entry(stored).State = EntityState.Modified;
            _context.SaveChanges();
        }
        return result;
    }

    /// <summary>
    /// Writes the area's items as CSV through KPItemClassMapFull, with every field quoted, and
    /// posts them as key + ".tmp" with the form fields. On success, a versioned area drops to
    /// version 0 while a null version stays null, and UploadTime is set. A null response gives
    /// ServerError when overwriting and ServerErrorNotOverwriting otherwise.
    /// </summary>
    private UpdateRasterBereichResult UploadItem(KPBereich bereich, ServerBereichVersion? serverVersion, string key, BenutzerKPRaster raster, Benutzer user, string bundesland, string kundennummer, bool overwrite)
    {
        var mergeResult = new UpdateRasterBereichResult
        {
            Version = bereich.Version,
            ServerVersion = serverVersion?.Version,
            Result = overwrite ? UpdateRasterResultCode.Overwriting : UpdateRasterResultCode.NotFoundOnServer
        };
        NameValueCollection values = new()
        {
            { "kundennr", kundennummer },
            { "bereichsname", key },
            { "bundesland", BundeslandType.Parse(bundesland).ShortCut },
            { "klassenstufe", raster.Klassenstufe },
            { "upload-origin", user.Benutzername }
        };
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = x => Console.WriteLine("badData " + x.RawRecord),
            IgnoreBlankLines = true,
            Quote = '"',
            ShouldQuote = x => true,
            TrimOptions = TrimOptions.Trim
        };
        var toUpload = "";
        using (var writer = new StringWriter())
        using (var csv = new CsvWriter(writer, config))
        {
            csv.Context.RegisterClassMap<KPItemClassMapFull>();
            csv.WriteRecords(bereich.Items);
            toUpload = writer.ToString();
        }

        var strm = new MemoryStream(Encoding.UTF8.GetBytes(toUpload));
        var response = HttpUploader.HttpUploadStream(
            FzConfig.KoennensprofilUploadUrl,
            strm,
            key + ".tmp",
            "kpfile",
            "application/octet-stream", values);
        if (response != null)
        {
            bereich.Version = bereich.Version.HasValue ? 0 : null;
            raster.UploadTime = DateTimeOffset.Now;
            _context.SaveChanges();
            // An area sent in place of a newer server copy stays reported as Overwriting.
            if (!overwrite) mergeResult.Result = UpdateRasterResultCode.Updated;
        }
        else
        {
            mergeResult.Result = overwrite ? UpdateRasterResultCode.ServerError : UpdateRasterResultCode.ServerErrorNotOverwriting;
        }

        return mergeResult;
    }


    /// <summary>
    /// Stores a client-sent raster as the caller's row for its Klassenstufe and Kundennummer,
    /// inserting it or replacing the stored one. Each save gives Version a new GUID; ApplyRaster
    /// and CheckForRasterUpdate compare that GUID to tell that a Zeugnissatz holds a different
    /// copy.
    /// </summary>
    public void SaveRaster(Benutzer user, BenutzerKPRaster raster)
    {
        var r = _context.BenutzerKPRasters.FirstOrDefault(r => r.Klassenstufe == raster.Klassenstufe && r.BesitzerId == user.Id && r.Kundennummer == raster.Kundennummer);
        if (r == null)
        {
            r = new BenutzerKPRaster(user)
            {
                Kundennummer = raster.Kundennummer,
                Klassenstufe = raster.Klassenstufe,
                Raster = raster.Raster,
            };
            r.Raster.Version = Guid.NewGuid().ToString();
            _context.BenutzerKPRasters.Add(r);
        }
        else
        {
            r.Raster = raster.Raster;
            r.Raster.Version = Guid.NewGuid().ToString();
            _context.BenutzerKPRasters.Update(r);
        }
        _context.SaveChanges();
    }

    /// <summary>
    /// Builds the area key as LoadRaster does and loads it from the "common" function. When
    /// NewToOldKPBereich returns null, the Fach_Bereich key is used as it is.
    /// </summary>
    public async Task<List<KPItem>> LoadAndereSchulenKpItems(string kundennummer, string bundesland, string klassenstufe, string fach, string? bereich)
    {
        var fachBereich = bereich == null ? fach : fach + "_" + bereich;
        var kpBereichAlt = KPMapping.NewToOldKPBereich(fachBereich, bundesland);
        var kpItemsResult = await LoadKPItems(kundennummer, kpBereichAlt ?? fachBereich, klassenstufe, bundesland, "common");
        return kpItemsResult.KpItems ?? [];
    }

    /// <summary>
    /// Same as above for the "eigene" function, passing the mapped key directly.
    /// </summary>
    public async Task<List<KPItem>> LoadEigeneKpItems(string kundennummer, string bundesland, string klassenstufe, string fach, string? bereich)
    {
        var fachBereich = bereich == null ? fach : fach + "_" + bereich;
        var kpBereichAlt = KPMapping.NewToOldKPBereich(fachBereich, bundesland);
        var kpItemsResult = await LoadKPItems(kundennummer, kpBereichAlt, klassenstufe, bundesland, "eigene");
        return kpItemsResult.KpItems;
    }


    /// <summary>
    /// Puts a raster into the Zeugnissatz content and saves it, with the branch chosen by the
    /// Jahrgang's Bundesland. RLP downloads a full raster on every call. Other states copy the
    /// caller's stored raster when its Version or HeadersVersion differs from the content's, or
    /// build and store a skeleton through LoadLocalRaster when there is no row. That lookup uses
    /// the Jahrgang's Kundennummer, not the parameter.
    /// </summary>
    public async Task<ZeugnissatzContainer> ApplyRaster(Benutzer user, string bundesland, string kundennummer, ZeugnissatzContainer currentZeugnissatz)
    {
        if (currentZeugnissatz.Jahrgang.Bundesland.ToLower() == BundeslandType.RLP.Iso.ToLower())
        {
            var raster = await LoadRaster(user, bundesland, kundennummer, currentZeugnissatz);
            currentZeugnissatz.Content.Raster = raster;
            // Content is changed in memory, so UpdateContentString runs before SaveChanges each
            // time the raster is replaced.
            currentZeugnissatz.UpdateContentString();
            _context.SaveChanges();
        }
        else
        {
            var klassenstufe = currentZeugnissatz.GetKlassenstufeCode();
            var localRaster = _context.BenutzerKPRasters.FirstOrDefault(r => r.Klassenstufe == klassenstufe && r.BesitzerId == user.Id && r.Kundennummer == currentZeugnissatz.Jahrgang.Kundennummer);
            if (localRaster != null && (currentZeugnissatz.Content.Raster?.Version != localRaster.Raster.Version || currentZeugnissatz.Content.Raster?.HeadersVersion != localRaster.Raster.HeadersVersion))
            {
                // The Zeugnissatz then holds the same raster instance as the stored row.
                currentZeugnissatz.Content.Raster = localRaster.Raster;
                currentZeugnissatz.UpdateContentString();
                _context.SaveChanges();
            }
            if (localRaster == null)
            {
                var localRaster2 = await LoadLocalRaster(user, currentZeugnissatz.Jahrgang.Bundesland, currentZeugnissatz.Jahrgang.Kundennummer, klassenstufe);
                currentZeugnissatz.Content.Raster = localRaster2.Raster;
                currentZeugnissatz.UpdateContentString();
                _context.SaveChanges();
            }
        }
        return currentZeugnissatz;
    }


    /// <summary>
    /// Reads the server's version list for one Klassenstufe as CSV rows mapped to
    /// ServerBereichVersion; this class uses each row's Bereich, Version and NumberOfItems.
    /// BadDataFound is null, so malformed fields do not throw.
    /// </summary>
    private async Task<List<ServerBereichVersion>> GetVersionen(Benutzer benutzer, string bundesland, string klassenstufe, string funktion = "published")
    {
        List<ServerBereichVersion> versionen = [];
        // The check URL is filled with function, the user's Kundennummer, Klassenstufe and
        // ShortCut.
        var uri = new Uri(string.Format(
            FzConfig.KoennensprofilCheckUrl,
            funktion,
            benutzer.Kundennummer,
            klassenstufe,
            BundeslandType.Parse(bundesland).ShortCut
        ));
        // As in the item download, a failed call is not caught, so an unreachable server makes
        // UploadRaster throw before anything is sent.
        var data = await HttpService.Instance.HttpClient.GetByteArrayAsync(uri);
        var memoryStream = new MemoryStream(data);
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = false,
            Delimiter = ";",
            MissingFieldFound = null,
            BadDataFound = null,
            IgnoreBlankLines = true,
            Quote = '"',
            TrimOptions = TrimOptions.Trim
        };
        using (var reader = new StreamReader(memoryStream))
        using (var csv = new CsvReader(reader, config))
        {
            versionen = [.. csv.GetRecords<ServerBereichVersion>()];
        }
        return versionen;
    }

    /// <summary>
    /// Reports whether the Zeugnissatz's raster should be refreshed. For RLP it checks against the
    /// server: it returns true when a mapped area missing from the Zeugnissatz has items there, or
    /// when an area's version differs from the server's, which also catches local edits such as
    /// local -5 against server 5. Connection errors return false instead of throwing. Other states
    /// only compare Version and HeadersVersion with the stored row.
    /// </summary>
    public async Task<bool> CheckForRasterUpdate(Benutzer user, string bundesland, string kundennummer, ZeugnissatzContainer currentZeugnissatz, string funktion = "published")
    {
        var doUpdate = false;
        if (currentZeugnissatz.Jahrgang?.Bundesland.ToLower() == BundeslandType.RLP.Iso.ToLower())
        {
            try
            {
                var versionen = await GetVersionen(user, bundesland, currentZeugnissatz.GetKlassenstufeCode(), funktion);
                // A Zeugnissatz without a raster first gets one through ApplyRaster, which
                // downloads and saves it, so this check can change stored data.
                if (currentZeugnissatz.Content.Raster == null)
                {
                    await ApplyRaster(user, bundesland, kundennummer, currentZeugnissatz);
                }
                KPMapping.GetRlpKpBereiche(currentZeugnissatz.GetKlassenstufeCode()).ToList().ForEach(kpFach =>
                {
                    var zeugnisFach = currentZeugnissatz.Content.Raster?.Faecher.FirstOrDefault(f => f.Key == kpFach.Key);
                    // A missing subject triggers an update only if at least one of its areas has
                    // items on the server, so areas that are empty on the server change nothing.
                    if (zeugnisFach == null)
                    {
                        kpFach.Bereiche.ToList().ForEach(kpBereich =>
                        {
                            var bereichKey = kpBereich == null ? kpFach.Key : kpFach.Key + "_" + kpBereich;
                            var key = KPMapping.NewToOldKPBereich(bereichKey, currentZeugnissatz.Jahrgang.Bundesland);
                            var numberOfItems = versionen.FirstOrDefault(v => v.Bereich == key)?.NumberOfItems ?? 0;
                            if (numberOfItems > 0)
                            {
                                doUpdate = true;
                            }
                        });
                        // return ends only this subject's lambda.
                        return;
                    }
                    var bereiche = kpFach.Bereiche;
                    bereiche.ToList().ForEach(kpBereich =>
                    {
                        var bereichKey = kpBereich == null ? kpFach.Key : kpFach.Key + "_" + kpBereich;
                        var key = KPMapping.NewToOldKPBereich(bereichKey, currentZeugnissatz.Jahrgang.Bundesland);
                        var numberOfItems = versionen.FirstOrDefault(v => v.Bereich == key)?.NumberOfItems ?? 0;
                        if (!zeugnisFach.Bereiche.Any(b => b.Key == kpBereich) && numberOfItems > 0)
                        {
                            doUpdate = true;
                        }
                    });
                });

                var rasterFaecher = currentZeugnissatz.Content.Raster?.Faecher;
                if (rasterFaecher == null) return doUpdate;
                rasterFaecher.ToList().ForEach(fach =>
                {
                    fach.Bereiche.ToList().ForEach(bereich =>
                    {
                        var bereichKey = bereich.Key == null ? fach.Key : fach.Key + "_" + bereich.Key;
                        var key = KPMapping.NewToOldKPBereich(bereichKey, currentZeugnissatz.Jahrgang.Bundesland);
                        var v = versionen.FirstOrDefault(v => v.Bereich == key);
                        // Areas the server does not list are skipped here.
                        if (v != null && v.Version != bereich.Version)
                        {
                            doUpdate = true;
                        }
                    });
                });
            }
            catch (HttpRequestException)
            {
                return false;
            }
            catch (WebException)
            {
                return false;
            }
        }
        else if(currentZeugnissatz != null){
            // The key is rebuilt as Klassenstufe_(Halbjahr+1); for example, Klassenstufe 3 with
            // Halbjahr 0 gives "3_1". A stored row is found only when its Klassenstufe equals this
            // exact string.
            var klassenstufe = currentZeugnissatz.Klassenstufe + "_" + (currentZeugnissatz.Halbjahr + 1);
            var localRaster = _context.BenutzerKPRasters.Where(r => r.Klassenstufe == klassenstufe && r.BesitzerId == user.Id && r.Kundennummer == kundennummer).FirstOrDefault();

            if (localRaster != null && (currentZeugnissatz.Content.Raster?.Version != localRaster.Raster.Version || currentZeugnissatz.Content.Raster?.HeadersVersion != localRaster.Raster.HeadersVersion))
            {
                doUpdate = true;
            }
        }

        return doUpdate;
    }

    /// <summary>
    /// Downloads the full server raster and makes it the caller's stored raster, carrying over
    /// local work unless replace is set. A local area whose negative version has the server
    /// version's magnitude keeps its items and its negative version (local -4 on server 4). With
    /// any other magnitude the server copy wins and only a log line is written (local -4 on server
    /// 5). Local areas with no version but with items are cloned and appended to the matching
    /// server subject.
    /// </summary>
    public async Task<BenutzerKPRaster> LoadMergeRaster(Benutzer user, string bundesland, string kundennummer, string klassenstufe, bool replace = false)
    {
        var kpRaster = await LoadRaster(user, bundesland, kundennummer, klassenstufe);
        var benutzerRaster = _context.BenutzerKPRasters.Where(r => r.Klassenstufe == klassenstufe && r.BesitzerId == user.Id && r.Kundennummer == kundennummer).FirstOrDefault();
        var toAdd = false;
        if (benutzerRaster == null)
        {
            benutzerRaster = new BenutzerKPRaster(user)
            {
                Klassenstufe = klassenstufe,
                Kundennummer = kundennummer
            };
            toAdd = true;
        }
        // replace skips all merging, so the stored raster becomes the plain server download.
        if (!replace)
        {
            kpRaster.Faecher.ForEach(fach =>
            {
                fach.Bereiche.ToList().ForEach(bereich =>
                {
                    var lokalBereich = FindBereich(benutzerRaster.Raster, fach, bereich);
                    if (lokalBereich != null && lokalBereich.Version < 0 && lokalBereich.Version * -1 == bereich.Version)
                    {
                        bereich.Items ??= [];
                        lokalBereich.Items ??= [];
                        bereich.Items.Clear();
                        lokalBereich.Items.ToList().ForEach(item =>
                        {
                            // Each local item goes through RenvodorKopierer.CloneObject, and the
                            // results fill the server area after its own items are cleared.
                            bereich.Items.Add((KPItem)RenvodorKopierer.CloneObject(item));
                        });
                        bereich.Version = lokalBereich.Version;
                        return;
                    }
                    if (lokalBereich != null && lokalBereich.Version < 0 && lokalBereich.Version * -1 != bereich.Version)
                    {
                        _logger.LogInformation("überschreibe lokale version, weil auf dem Server geändert");
                    }
                });
                // Local areas are appended only to subjects that the server raster has; a local
                // subject it lacks is not carried over.
                var lokalFach = FindFach(benutzerRaster.Raster, fach);
                if (lokalFach == null) return;
                var kpBereiche = lokalFach.Bereiche;
                if (kpBereiche == null) return;
                // Only areas with no version and at least one item are appended, so versioned
                // local areas never add a second copy here.
                kpBereiche.ToList().Where(b => !b.Version.HasValue && (b.Items?.Count > 0)).ToList().ForEach(bereich =>
                {
                    var clonedBereich = (KPBereich)RenvodorKopierer.CloneObject(bereich);
                    fach.Bereiche.Add(clonedBereich);
                });
            });
        }
        // The merged server raster replaces the stored one; a new row is added and an existing row
        // is marked for update before saving.
        benutzerRaster.Raster = kpRaster;
        if (toAdd)
        {
            _context.Add(benutzerRaster);
            _context.SaveChanges();
        }
        else
        {
            _context.Update(benutzerRaster);
            _context.SaveChanges();
        }
        return benutzerRaster!;
    }
}
