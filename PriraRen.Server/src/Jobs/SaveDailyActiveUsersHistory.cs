/*
 * Background job that once a day records, as a daily activity entry, the count returned by
 * GetYesterdayActiveUsers.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;

namespace PriraRen.Server.Jobs;

/// <summary>
/// Daily, shortly after local midnight: stores the number of users active since yesterday
/// (GetActiveUsersHistory).
/// </summary>
public class SaveDailyActiveUsersHistory : ScopedIntervalJob
{
    public SaveDailyActiveUsersHistory(IServiceProvider services, ILogger<SaveDailyActiveUsersHistory> logger)
        : base(services, logger)
    {
    }

    /// <summary>
    /// This is the delay until five minutes past the next local midnight. Example: at 23:50 the
    /// delay is 15 minutes, and right after a run at 00:05 it is just under 24 hours, so the runs
    /// stay aligned to local midnight.
    /// </summary>
    protected override TimeSpan NextDelay() => DateTime.Today.AddDays(1).AddMinutes(5) - DateTime.Now;

    protected override Task RunAsync(IServiceProvider services, CancellationToken ct)
    {
        var statistics = services.GetRequiredService<InstanceStatisticsService>();
        // The timestamp is taken at run time, shortly after local midnight, so it falls on the day
        // after the one the previous evening ended.
        statistics.SaveDailyActivityEntry(new DailyActivityEntry { Timestamp = DateTimeOffset.Now, CountActiveUsers = statistics.GetYesterdayActiveUsers() });
        return Task.CompletedTask;
    }
}
