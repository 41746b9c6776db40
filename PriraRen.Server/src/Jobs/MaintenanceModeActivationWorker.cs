using PriraRen.Server.Service;

namespace PriraRen.Server.Jobs;

/// <summary>
/// Every 5 seconds: turns a due maintenance schedule into active maintenance and announces it, even
/// when no client polls the status.
/// </summary>
public class MaintenanceModeActivationWorker : ScopedIntervalJob
{
    public MaintenanceModeActivationWorker(IServiceProvider services, ILogger<MaintenanceModeActivationWorker> logger)
        : base(services, logger)
    {
    }

    protected override TimeSpan NextDelay() => TimeSpan.FromSeconds(5);

    protected override Task RunAsync(IServiceProvider services, CancellationToken ct)
    {
        return services.GetRequiredService<MaintenanceModeService>().ProcessScheduledActivationAsync(ct);
    }
}
