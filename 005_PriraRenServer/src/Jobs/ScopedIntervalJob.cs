namespace PriraRen.Server.Jobs;

/// <summary>
/// Base of the background jobs: after each delay it runs the job in a DI scope of its own (jobs have
/// no HttpContext, so they touch only Benutzer, activity and maintenance rows); a failed run is
/// logged and the next one goes ahead.
/// </summary>
public abstract class ScopedIntervalJob : BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger _logger;

    protected ScopedIntervalJob(IServiceScopeFactory scopeFactory, ILogger logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected abstract TimeSpan NextDelay();

    protected abstract Task RunAsync(IServiceProvider services, CancellationToken ct);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(NextDelay(), stoppingToken);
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
