/*
 * Serves the HTTP API for Koennensprofil grids ("Raster") and their items, passing each request on
 * to KoennensprofilService with the current Benutzer where one is needed. Loading a grid first
 * resolves the licence for the customer number. The licence's Bundesland then decides whether a
 * merged or a local grid is loaded. The other endpoints only log and forward their parameters.
 */
using PriraRen.Data.ContentModel;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Koennensprofil;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics.CodeAnalysis;

namespace PriraRen.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
public class KoennensprofilController : ControllerBase
{
    private readonly ILogger<KoennensprofilController> _logger;
    private readonly KoennensprofilService _koennensprofilService;

    [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
    public KoennensprofilController(ILogger<KoennensprofilController> logger, KoennensprofilService koennensprofilService)
    {
        _logger = logger;
        _koennensprofilService = koennensprofilService;
    }

    [HttpGet]
    [Route("loadRaster")]
    [RenvodorAuthorize]
    public async Task<BenutzerKPRaster> LoadRaster(string kundennummer, string klassenstufe)
    {
        _logger.LogInformation("loadRaster");
        var user = HttpContext.GetBenutzer();

        // The Bundesland comes from the licence for kundennummer, not from the request.
        var lizenz = _koennensprofilService.GetLizenz(kundennummer);

        // Bundesland codes are compared case-insensitively by lowercasing both sides. RLP is the
        // only state that gets a merged grid, and it is called with the final flag false.
        if (lizenz.Bundesland.ToLower() == BundeslandType.RLP.Iso.ToLower())
        {
            return await _koennensprofilService.LoadMergeRaster(user, lizenz.Bundesland, lizenz.Kundennummer, klassenstufe, false);
        }
        else if (lizenz.Bundesland.ToLower() == BundeslandType.Hessen.Iso.ToLower())
        {
            // Hessen, BW and NDS all load the same local grid from the whole licence object.
            return await _koennensprofilService.LoadLocalRaster(user, lizenz, klassenstufe);
        }
        else if (lizenz.Bundesland.ToLower() == BundeslandType.BW.Iso.ToLower())
        {
            return await _koennensprofilService.LoadLocalRaster(user, lizenz, klassenstufe);
        }
        else if (lizenz.Bundesland.ToLower() == BundeslandType.NDS.Iso.ToLower())
        {
            return await _koennensprofilService.LoadLocalRaster(user, lizenz, klassenstufe);
        }
        else
        {
            // Any other Bundesland fails as an unhandled exception rather than a client error.
            throw new Exception("Kein Raster für Bundesland: " + lizenz.Bundesland);
        }
    }

    [HttpGet]
    [Route("downloadRaster")]
    [RenvodorAuthorize]
    public async Task<BenutzerKPRaster> DownloadRaster(string klassenstufe, string bundesland, string kundennummer)
    {
        _logger.LogInformation("DownloadRaster");
        var user = HttpContext.GetBenutzer();
        // Query parameters bind by name, so passing them to the service in a different order from
        // the signature has no effect on the values.
        return await _koennensprofilService.DownloadRaster(user, bundesland, kundennummer, klassenstufe);
    }

    [HttpGet]
    [Route("loadEigene")]
    [RenvodorAuthorize]
    public async Task<List<KPItem>> LoadEigene(string kundennummer, string klassenstufe, string bundesland, string fach, string bereich)
    {
        _logger.LogInformation("loadEigene");
        // Here kundennummer, bundesland and klassenstufe are passed to the service in a different
        // order from the endpoint's parameters. The service call for other schools below uses the
        // same order.
        return await _koennensprofilService.LoadEigeneKpItems(kundennummer, bundesland, klassenstufe, fach, bereich);
    }

    [HttpGet]
    [Route("loadAndereSchulen")]
    [RenvodorAuthorize]
    public async Task<List<KPItem>> LoadAndereSchulen(string kundennummer, string bundesland, string klassenstufe, string fach, string bereich)
    {
        _logger.LogInformation("loadAndereSchulen");
        return await _koennensprofilService.LoadAndereSchulenKpItems(kundennummer, bundesland, klassenstufe, fach, bereich);
    }

    [HttpPost]
    [Route("saveRaster")]
    [RenvodorAuthorize]
    public void SaveRaster([FromBody] BenutzerKPRaster raster)
    {
        _logger.LogInformation("saveRaster");
        var user = HttpContext.GetBenutzer();
        // The grid comes from the request body and is saved for the current user with no result
        // returned.
        _koennensprofilService.SaveRaster(user, raster);
    }

    [HttpPost]
    [Route("uploadRaster")]
    [RenvodorAuthorize]
    public async Task<List<UpdateRasterBereichResult>> UploadRaster(bool overwrite, string bundesland, [FromBody] BenutzerKPRaster raster)
    {
        _logger.LogInformation("uploadRaster");
        var user = HttpContext.GetBenutzer();
        // The overwrite flag is passed through unchanged. The per-Bereich results from the service
        // are returned to the client.
        return await _koennensprofilService.UploadRaster(user, bundesland, raster, overwrite);
    }
}
