using PriraRen.Server.Auth;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers
{
    [Route( "api/[controller]/[action]" )]
    [ApiController]
    [RenvodorAuthorize]
    public class InstanceStatisticsController : ControllerBase
    {
        private readonly InstanceStatisticsService _infoService;

        public InstanceStatisticsController(
            InstanceStatisticsService infoService
            )
        {
            _infoService = infoService;
        }

        [HttpGet]
        public string GetVersion()
        {
            return VersionService.GetVersionInfo().ServerVersion;
        }

        [HttpGet]
        public int GetCountKundennummer()
        {
            return _infoService.GetCountKundennummer();
        }

        [HttpGet]
        public int GetCountUsers()
        {
            return _infoService.GetCountUsers();
        }

        [HttpGet]
        public int GetCountActiveUsers()
        {
            return _infoService.GetCountActiveUsers();
        }

        [HttpGet]
        public List<ActivityDto> GetActivityHistory(DateTimeOffset? from, DateTimeOffset? to)
        {
            return _infoService.GetActivityHistory(from, to);
        }

        [HttpGet]
        public List<ActivityDto> GetActiveUsersHistory(DateTimeOffset? from, DateTimeOffset? to)
        {
            return _infoService.GetActiveUsersHistory(from, to);
        }
    }
}
