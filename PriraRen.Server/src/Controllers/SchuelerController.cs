/*
 * Creates and deletes Schueler records through SchuelerService and returns the affected Jahrgang
 * as a JahrgangScopeDto. The bulk path rebuilds entities from the posted scope with
 * JahrgangMapper.InitFromScope on the shared IApplicationDbContext, then saves that context
 * itself.
 */
using System;
using System.Linq;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Mapping;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class SchuelerController : ControllerBase
    {
        private readonly ILogger<SchuelerController> _logger;
        private readonly SchuelerService _schuelerService;
        private readonly IApplicationDbContext _context;

        public SchuelerController(
            ILogger<SchuelerController> logger,
            SchuelerService schuelerService,
            IApplicationDbContext context
            )
        {
            _logger = logger;
            _schuelerService = schuelerService;
            _context = context;
        }


        [RenvodorAuthorize]
        [HttpPost]
        [Route("create")]
        public JahrgangScopeDto CreateSchueler(string idJahrgang)
        {
            // Guid.Parse throws FormatException on a malformed id.
            Guid jgId = Guid.Parse(idJahrgang);

            return JahrgangMapper.ToScope(_schuelerService.Create(jgId));
        }

        [RenvodorAuthorize]
        [HttpPost]
        [Route("createMultiple")]
        public JahrgangScopeDto CreateMultipleSchueler(Guid jahrgangId, JahrgangScopeDto scope)
        {
            // First throws InvalidOperationException if the posted scope holds no Jahrgang with
            // jahrgangId.
            var jg = JahrgangMapper.InitFromScope(_context, scope).Jahrgaenge.First(j => j.Id == jahrgangId);
            
            _schuelerService.CreateMultiple(jg.Schuelers);
            // SaveChanges must follow CreateMultiple, so the new Schuelers on the rebuilt context
            // are written before the scope is mapped back.
            _context.SaveChanges();
            return JahrgangMapper.ToScopeIncludeZeugnisse(jg);
        }

        [RenvodorAuthorize]
        [HttpDelete]
        [Route("delete")]
        public void DeleteSchueler(string idSchueler)
        {

            _schuelerService.Delete(Guid.Parse(idSchueler));
        }

    }
}
