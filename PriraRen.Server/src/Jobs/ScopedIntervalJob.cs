namespace PriraRen.Server.Jobs;

/// <summary>
/// Base of the background jobs: once the host has started (and so migrated the database), after each
/// delay it runs the job in a DI scope of its own (jobs have no HttpContext, so they touch only
/// Benutzer, activity and maintenance rows); a failed run is logged and the next one goes ahead.
/// The setting Jobs:{class name} (a TimeSpan) replaces the job's own period.
/// </summary>
public abstract class ScopedIntervalJob : BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IHostApplicationLifetime _lifetime;
    private readonly ILogger _logger;
    private readonly TimeSpan? _configuredPeriod;

    protected ScopedIntervalJob(IServiceProvider services, ILogger logger)
    {
        _scopeFactory = services.GetRequiredService<IServiceScopeFactory>();
        _lifetime = services.GetRequiredService<IHostApplicationLifetime>();
        _configuredPeriod = services.GetRequiredService<IConfiguration>().GetValue<TimeSpan?>("Jobs:" + GetType().Name);
        _logger = logger;
    }

    protected abstract TimeSpan NextDelay();

    protected abstract Task RunAsync(IServiceProvider services, CancellationToken ct);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var started = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.ApplicationStarted, stoppingToken);
        await Task.Delay(Timeout.Infinite, started.Token).ContinueWith(_ => { }, TaskScheduler.Default);
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(_configuredPeriod ?? NextDelay(), stoppingToken);
                using var scope = _scopeFactory.CreateScope();
                await RunAsync(scope.ServiceProvider, stoppingToken);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "{Job} fehlgeschlagen", GetType().Name);
            }
        }
    }
}
