/*
 * Background job that every ten minutes records one activity entry with the current number of
 * active users, taken from the scoped InstanceStatisticsService.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;

namespace PriraRen.Server.Jobs;

/// <summary>
/// Every 10 minutes: stores the number of users active in the last 10 minutes (GetActivityHistory).
/// </summary>
public class SaveCurrentUsersHistoryAction : ScopedIntervalJob
{
    public SaveCurrentUsersHistoryAction(IServiceProvider services, ILogger<SaveCurrentUsersHistoryAction> logger)
        : base(services, logger)
    {
    }

    protected override TimeSpan NextDelay() => TimeSpan.FromMinutes(10);

    protected override Task RunAsync(IServiceProvider services, CancellationToken ct)
    {
        var statistics = services.GetRequiredService<InstanceStatisticsService>();
        // The timestamp is local time with its offset (DateTimeOffset.Now). The count is taken
        // while the entry is built, so the timestamp and the count belong to the same run.
        statistics.SaveActivityEntry(new ActivityEntry { Timestamp = DateTimeOffset.Now, CountActiveUsers = statistics.GetCountActiveUsers() });
        return Task.CompletedTask;
    }
}
