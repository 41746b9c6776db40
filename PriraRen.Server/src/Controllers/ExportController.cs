/*
 * Exposes three authorized endpoints that export a Jahrgang's data through ExportService: as a
 * summary result, as an upload to a remote target, or as a downloadable file. Each action calls
 * EnsureWritable on a Kundennummer before calling the service, so the license check always runs
 * before any export work.
 */
using PriraRen.Data;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Transfer.Export;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;

namespace PriraRen.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
public class ExportController : ControllerBase
{
  private readonly ILogger<ExportController> _logger;
  private readonly ExportService _exportService;
  private readonly LicenseRestrictionService _licenseRestrictionService;
  private readonly IApplicationDbContext _context;


  public ExportController(ILogger<ExportController> logger, ExportService exportService,
    LicenseRestrictionService licenseRestrictionService, IApplicationDbContext context)
  {
    _logger = logger;
    _exportService = exportService;
    _licenseRestrictionService = licenseRestrictionService;
    _context = context;
  }


  [HttpGet]
  [RenvodorAuthorize]
  [Route("getExportInfo")]
  public ExportResult GetExportInfo(Guid idJahrgang)
  {
    _logger.LogInformation("GetExportInfo");
    var jahrgang = _context.Jahrgaenge.FirstOrDefault(item => item.Id == idJahrgang);
    // The stored Jahrgang supplies the Kundennummer. If no Jahrgang matches idJahrgang, the
    // current user's Kundennummer is checked instead, and the service still receives the unmatched
    // id.
    _licenseRestrictionService.EnsureWritable(
      jahrgang?.Kundennummer ?? HttpContext.GetBenutzer().Kundennummer,
      "Der Export von Zeugnissen und Faechern");
    return _exportService.GetExportInfo(idJahrgang);
  }


  [HttpPost]
  [RenvodorAuthorize]
  [Route("exportToInternet")]
  public ExportResult ExportToInternet(dynamic body)
  {
    _logger.LogInformation("ImportToInternet");
    // Without a Benutzer in HttpContext.Items, neither the license check nor the export runs, and
    // NoUser is returned.
    if (HttpContext.Items["User"] is Benutzer benutzer)
    {
      // This license check uses the Kundennummer sent in the request body.
      _licenseRestrictionService.EnsureWritable(
        (string)body.kundennummer.Value,
        "Der Export von Zeugnissen und Faechern");
      var schuelerIds = new List<Guid>();
      // Guid.Parse throws on any malformed entry, so one bad schuelerId fails the whole request.
      foreach (var id in body.schuelerIds)
        schuelerIds.Add(Guid.Parse((string)id.Value));

      return _exportService.ExportToInternet(
        benutzer, (string)body.name.Value, (string)body.vorname.Value, (string)body.passwort.Value,
        Guid.Parse((string)body.idJahrgang.Value), (string)body.kundennummer.Value, schuelerIds);
    }

    return new ExportResult(ExportResultCode.NoUser);
  }


  [HttpPost]
  [RenvodorAuthorize]
  [Route("exportToLocal")]
  public IActionResult ExportToLocal(dynamic body)
  {
    _logger.LogInformation("exportToLocal");
    _licenseRestrictionService.EnsureWritable(
      HttpContext.GetBenutzer().Kundennummer,
      "Der Export von Zeugnissen und Faechern");
    var stream = _exportService.ExportToLocal(HttpContext.GetBenutzer(), (string)body.name.Value, (string)body.vorname.Value,
      (string)body.passwort.Value, Guid.Parse((string)body.idJahrgang.Value));
    // Rewinding makes the download start at the stream's first byte, even if writing left the
    // position at the end.
    stream.Seek(0, SeekOrigin.Begin);
    // FileStreamResult disposes the stream after sending it as transfer.fzt.
    var result = new FileStreamResult(stream, "application/fzt");
    result.FileDownloadName = "transfer.fzt";
    return result;
  }
}
