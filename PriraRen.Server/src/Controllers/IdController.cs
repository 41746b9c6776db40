/*
 * Returns a list of 100 freshly generated random GUIDs on each GET to api/Id/get.
 */
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers
{
    [Route( "api/[controller]" )]
    [ApiController]
    public class IdController : ControllerBase
    {
        [HttpGet]
        [Route( "get" )]
        public ICollection<Guid> Get()
        {
            return Enumerable.Range( 0, 100 ).Select( i => Guid.NewGuid() ).ToList();
        }
    }
}
