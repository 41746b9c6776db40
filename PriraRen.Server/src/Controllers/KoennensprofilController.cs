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
    private readonly KoennensprofilService _koennensprofileService;

    [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen")]
    public KoennensprofilController(ILogger<KoennensprofilController> logger, KoennensprofilService koennensprofileService)
    {
        _logger = logger;
        _koennensprofileService = koennensprofileService;
    }

    [HttpGet]
    [Route("loadRaster")]
    [RenvodorAuthorize]
    public async Task<BenutzerKPRaster> LoadRaster(string kundennummer, string klassenstufe)
    {
        _logger.LogInformation("loadRaster");
        var user = HttpContext.GetBenutzer();

        var lizenz = _koennensprofileService.GetLizenz(kundennummer);

        if (lizenz.Bundesland.ToLower() == BundeslandType.RLP.Iso.ToLower())
        {
            var raster = await _koennensprofileService.LoadMergeRaster(user, lizenz.Bundesland, lizenz.Kundennummer, klassenstufe, false);
            return raster;
        }
        else if (lizenz.Bundesland.ToLower() == BundeslandType.Hessen.Iso.ToLower())
        {
            var raster = await _koennensprofileService.LoadLocalRaster(user, lizenz, klassenstufe);
            return raster;
        }
        else if (lizenz.Bundesland.ToLower() == BundeslandType.BW.Iso.ToLower())
        {
            var raster = await _koennensprofileService.LoadLocalRaster(user, lizenz, klassenstufe);
            return raster;
        }
        else if (lizenz.Bundesland.ToLower() == BundeslandType.NDS.Iso.ToLower())
        {
            var raster = await _koennensprofileService.LoadLocalRaster(user, lizenz, klassenstufe);
            return raster;
        }
        else
        {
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
        var raster = await _koennensprofileService.DownloadRaster(user, bundesland, kundennummer, klassenstufe);
        return raster;
    }

    [HttpGet]
    [Route("loadEigene")]
    [RenvodorAuthorize]
    public async Task<List<KPItem>> LoadEigene(string kundennummer, string klassenstufe, string bundesland, string fach, string bereich)
    {
        _logger.LogInformation("loadEigene");
        var items = await _koennensprofileService.LoadEigeneKpItems(kundennummer, bundesland, klassenstufe, fach, bereich);
        return items;
    }

    [HttpGet]
    [Route("loadAndereSchulen")]
    [RenvodorAuthorize]
    public async Task<List<KPItem>> LoadAndereSchulen(string kundennummer, string bundesland, string klassenstufe, string fach, string bereich)
    {
        _logger.LogInformation("loadAndereSchulen");
        var items = await _koennensprofileService.LoadAndereSchulenKpItems(kundennummer, bundesland, klassenstufe, fach, bereich);
        return items;
    }

    [HttpPost]
    [Route("saveRaster")]
    [RenvodorAuthorize]
    public void SaveRaster([FromBody] BenutzerKPRaster raster)
    {
        _logger.LogInformation("saveRaster");
        var user = HttpContext.GetBenutzer();
        _koennensprofileService.SaveRaster(user, raster);
    }

    [HttpPost]
    [Route("uploadRaster")]
    [RenvodorAuthorize]
    public async Task<List<UpdateRasterBereichResult>> UploadRaster(bool overwrite, string bundesland, [FromBody] BenutzerKPRaster raster)
    {
        _logger.LogInformation("uploadRaster");
        var user = HttpContext.GetBenutzer();
        var result = await _koennensprofileService.UploadRaster(user, bundesland, raster, overwrite);
        return result;
    }
}
