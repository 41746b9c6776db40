/*
 * Serves report data scoped to a Jahrgang for the calling Benutzer, read from
 * HttpContext.Items["User"]. When no Jahrgang id is given, the counting endpoints fall back to the
 * user's ActiveJahrgangId. Missing user or missing Jahrgang yields an empty result rather than an
 * error. The Jahrgang endpoints pass entities through JahrgangMapper.ToScopeIncludeZeugnisse, so
 * the DTO also carries Zeugnisse.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Mapping;
using PriraRen.Server.Reports;
using PriraRen.Server.Service;
using PriraRen.Server.Tools;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ReportsController : ControllerBase
    {
        private readonly ILogger<ReportsController> _logger;
        private readonly ReportsService _reportsService;
        private readonly JahrgangService _jahrgangService;

        public ReportsController(ILogger<ReportsController> logger, ReportsService reportsService, JahrgangService jahrgangService)
        {
            _logger = logger;
            _reportsService = reportsService;
            _jahrgangService = jahrgangService;
        }

        [HttpGet]
        [Route("getGeschlechter")]
        [RenvodorAuthorize]
        public Dictionary<string, int> GetGeschlechter(Guid? idJahrgang)
        {
            Benutzer? user = HttpContext.Items["User"] as Benutzer;
            if(user != null)
            {
                // If idJahrgang is null, the user's ActiveJahrgangId is used. When both are null
                // the pattern does not match and the empty dictionary below is returned.
                if ((idJahrgang ?? user.ActiveJahrgangId) is Guid idJg)
                {
                    return _reportsService.GetGeschlechter(idJg, user);
                }
            }
            return new Dictionary<string, int>();

        }

        [HttpGet]
        [Route("getFormulartypen")]
        [RenvodorAuthorize]
        public Dictionary<string, int> GetFormulartypen(Guid? idJahrgang)
        {
            Benutzer? user = HttpContext.Items["User"] as Benutzer;
            if (user != null)
            {
                // Same fallback as GetGeschlechter, written as explicit branches: the passed id
                // wins, then ActiveJahrgangId, otherwise an empty dictionary.
                if (idJahrgang != null)
                {
                    return _reportsService.GetFormulartypen((Guid)idJahrgang, user);
                }
                else if (user.ActiveJahrgangId != null)
                {
                    return _reportsService.GetFormulartypen((Guid)user.ActiveJahrgangId, user);
                }


            }
            return new Dictionary<string, int>();

        }

        [HttpGet]
        [Route("getAlleJahrgaenge")]
        [RenvodorAuthorize]
        public JahrgangScopeDto GetAlleJahrgaenge()
        {
            return JahrgangMapper.ToScopeIncludeZeugnisse(_jahrgangService.GetAlleJahrgaenge(HttpContext.GetBenutzer()));
        }

        [HttpGet]
        [Route("getJahrgang")]
        [RenvodorAuthorize]
        public JahrgangScopeDto GetJahrgang(string idJahrgang)
        {
            Benutzer? user = HttpContext.Items["User"] as Benutzer;
            if (user != null)
            {
                // Guid.Parse throws FormatException for a malformed idJahrgang; only the
                // missing-user case gets the empty DTO below.
                return JahrgangMapper.ToScopeIncludeZeugnisse(_jahrgangService.GetJahrgang(Guid.Parse(idJahrgang), user));
            }

            return new JahrgangScopeDto();
        }

        [HttpGet]
        [Route("getJahrgangSelectOptions")]
        [RenvodorAuthorize]
        public ICollection<ReportJahrgangSelectionOptionDto> GetJahrgangSelectionOptions()
        {
            Benutzer? user = HttpContext.Items["User"] as Benutzer;
            if (user != null)
            {
                return _reportsService.GetJahrgangSelectionOptions(user);
            }

            // An empty list, not null, so callers can always iterate the result.
            return new List<ReportJahrgangSelectionOptionDto>();
        }
    }
}
