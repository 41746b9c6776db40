/*
 * Passes a Jahrgang GUID or unlock data to ArchiveService and turns the results into HTTP replies.
 * Archiving and restoring act on one Jahrgang directly. Temporary unlocking takes three calls in
 * order: request-code yields a code, an archive admin turns that code into a token through
 * admin/generate, and unlock applies the token. Every endpoint carries RenvodorAuthorize, and
 * token generation also checks the caller against the archive-admin list.
 */
using AutoMapper;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace PriraRen.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
public class ArchiveController : ControllerBase
{
    private readonly ArchiveService _archiveService;
    private readonly IApplicationDbContext _context;
    private readonly ILogger<ArchiveController> _logger;
    
    public ArchiveController(
        ArchiveService archiveService,
        IApplicationDbContext context,
        ILogger<ArchiveController> logger)
    {
        _archiveService = archiveService;
        _context = context;
        _logger = logger;
    }

    [HttpPost("archive/{jahrgangId:guid}")]
    [Auth.RenvodorAuthorize]
    public ActionResult Archive(Guid jahrgangId)
    {
        _archiveService.ArchiveManually(jahrgangId);
        return Ok();
    }

    [HttpPost("restore/{jahrgangId:guid}")]
    [Auth.RenvodorAuthorize]
    public ActionResult Restore(Guid jahrgangId)
    {
        try
        {
            _archiveService.RestoreManually(jahrgangId);
            return Ok();
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException becomes a 400 carrying its message; any other
            // exception propagates, and Archive above catches none at all.
            return BadRequest(new { error = ex.Message });
        }
    }

    [HttpGet("request-code/{jahrgangId:guid}")]
    [Auth.RenvodorAuthorize]
    public ActionResult<Dto.ArchiveRequestCodeDto> GetRequestCode(Guid jahrgangId)
    {
        var code = ArchiveService.GenerateUnlockRequestCode(jahrgangId);
        return Ok(new Dto.ArchiveRequestCodeDto(code));
    }

    [HttpPost("unlock")]
    [Auth.RenvodorAuthorize]
    public ActionResult<Dto.ArchiveUnlockResponseDto> Unlock(Dto.ArchiveUnlockRequestDto request)
    {
        if (string.IsNullOrWhiteSpace(request.Token))
        {
            return BadRequest(new Dto.ArchiveUnlockResponseDto(false, "Kein Token angegeben."));
        }

        var result = _archiveService.ApplyUnlockToken(request.Token);
        // A null result is answered with a 400 naming an invalid or expired code; otherwise the
        // service result travels back inside the response DTO.
        if (result == null)
        {
            return BadRequest(new Dto.ArchiveUnlockResponseDto(false, "Ungültiger oder abgelaufener Freigabe-Code."));
        }

        return Ok(new Dto.ArchiveUnlockResponseDto(true, "Jahrgang wurde temporär freigegeben.", result));
    }

    [HttpPost("admin/generate")]
    [Auth.RenvodorAuthorize]
    public ActionResult<Dto.ArchiveAdminGenerateResponseDto> GenerateToken(Dto.ArchiveAdminGenerateRequestDto request)
    {
        var user = HttpContext.Items["User"] as Benutzer;
        // Besides RenvodorAuthorize, the caller's user name must pass IsArchiveAdmin; a missing
        // user in HttpContext.Items also ends in 403, logged with a null name.
        if (user == null || !_archiveService.IsArchiveAdmin(user.Benutzername))
        {
            _logger.LogWarning("Unauthorized access to GenerateToken by user '{User}'", user?.Benutzername);
            return StatusCode(StatusCodes.Status403Forbidden);
        }

        // The admin submits the code a user got from request-code; parsing it yields the Jahrgang
        // id, or null when the code is not recognised.
        var jahrgangId = ArchiveService.ParseUnlockRequestCode(request.RequestCode);
        if (jahrgangId == null)
        {
            return BadRequest(new { error = "Ungültiger Anforderungscode." });
        }

        var token = _archiveService.GenerateUnlockToken(jahrgangId.Value, request.ValidDays);
        // The reported expiry is computed here from the current UTC time, e.g. ValidDays 30 gives
        // now plus 30 days, and is not read from the token.
        return Ok(new Dto.ArchiveAdminGenerateResponseDto(token, DateTime.UtcNow.AddDays(request.ValidDays)));
    }
}
