/*
 * Tells the client whether the database schema matches the EF Core migrations built into the
 * server.
 */
using PriraRen.Server.ContentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class VersionController : ControllerBase
    {
        private readonly IApplicationDbContext _context;
        public VersionController(IApplicationDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        [Route("isDbVersionCompatible")]
        public bool IsDbVersionCompatible()
        {
            var migrations = _context.Database.GetMigrations();
            var applied = _context.Database.GetAppliedMigrations();

            // SequenceEqual needs the same migrations in the same order. A pending migration, or
            // an applied one unknown to this build, returns false.
            if (migrations.SequenceEqual(applied))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
