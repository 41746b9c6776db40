/*
 * Returns the version info from VersionService and whether Electron is active, read from the
 * shared ElectronService instance.
 */
using PriraRen.Server.Dto;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers
{
    [Route( "api/[controller]" )]
    [ApiController]
    public class InfoController : ControllerBase
    {
        [HttpGet]
        public RenvodorVersionInfo Get( long? idJahrgang )
        {
            return VersionService.GetVersionInfo();
        }


        [HttpGet( "isElectronActive" )]
        public ActionResult<bool> IsElectronActive()
        {
            // The flag is sent wrapped in Ok, with status 200.
            return Ok( ElectronService.Instance.IsElectronActive );
        }
    }
}
