/*
 * Reports instance-wide statistics: the server version, counts of customer numbers, users and
 * active users, and activity histories, each passed straight through from
 * InstanceStatisticsService or VersionService. The [action] route token makes each method name its
 * own path segment, e.g. api/InstanceStatistics/GetCountUsers. The class-level RenvodorAuthorize
 * applies to every endpoint.
 */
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
        private readonly InstanceStatisticsService _instanceStatisticsService;

        public InstanceStatisticsController(
            InstanceStatisticsService instanceStatisticsService
            )
        {
            _instanceStatisticsService = instanceStatisticsService;
        }

        [HttpGet]
        public string GetVersion()
        {
            return VersionService.GetVersionInfo().ServerVersion;
        }

        [HttpGet]
        public int GetCountKundennummer()
        {
            return _instanceStatisticsService.GetCountKundennummer();
        }

        [HttpGet]
        public int GetCountUsers()
        {
            return _instanceStatisticsService.GetCountUsers();
        }

        [HttpGet]
        public int GetCountActiveUsers()
        {
            return _instanceStatisticsService.GetCountActiveUsers();
        }

        [HttpGet]
        public List<ActivityDto> GetActivityHistory(DateTimeOffset? from, DateTimeOffset? to)
        {
            return _instanceStatisticsService.GetActivityHistory(from, to);
        }

        [HttpGet]
        public List<ActivityDto> GetActiveUsersHistory(DateTimeOffset? from, DateTimeOffset? to)
        {
            return _instanceStatisticsService.GetActiveUsersHistory(from, to);
        }
    }
}
