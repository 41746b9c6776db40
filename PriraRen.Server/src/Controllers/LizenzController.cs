/*
 * Exposes two license endpoints under api/Lizenz that only hand the customer number on to
 * LizenzService. downloadlizenz also forwards a connection id and sends no body back. getLizenz
 * loads a Schullizenz and maps it, together with its Zeugniskopflizenzen, to a LizenzScope DTO.
 */
using System;
using System.Threading.Tasks;
using PriraRen.Server.Dto;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Mapping;
using ContentModel = PriraRen.Server.ContentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class LizenzController : ControllerBase
    {
        private ILogger<LizenzController> _logger;
        private LizenzService _licenseService;

        public LizenzController(ILogger <LizenzController> logger, LizenzService licenseService)
        {
            _logger = logger;
            _licenseService = licenseService;
        }


        [HttpGet]
        [Route("downloadlizenz")]
        public async Task DownloadLizenz(string kundennummer, string connectionId)
        {
            await _licenseService.DownloadLicense(kundennummer, connectionId);
        }

        [HttpGet]
        [Route("getLizenz")]
        public async Task<LizenzScope> GetLizenz(string kundennummer)
        {
            // Only this action trims the customer number, so surrounding whitespace does not
            // change the lookup; DownloadLizenz passes its value on unchanged.
            ContentModel.Schullizenz license = await _licenseService.GetLicense(kundennummer.Trim());

            return LizenzMapper.ToScopeIncludeZeugniskopflizenzen(license);
        }
    }
}
