/*
 * Runs for the host's lifetime and works through queued auto-backup jobs one at a time from the
 * dispatcher's channel. Each job gets its own DI scope, so scoped services such as AutoBackup are
 * resolved fresh for that job and disposed after it, and a failing job is logged while the loop
 * moves on.
 */
using Microsoft.Extensions.Hosting;

namespace PriraRen.Server.Backup;

/// <summary>
/// Hintergrunddienst, der AutoBackup-Jobs aus dem <see cref="AutoBackupDispatcher"/> sequentiell abarbeitet.
/// Jeder Job läuft in einem eigenen Scope.
/// </summary>
public class AutoBackupWorkerService : BackgroundService
{
    private readonly AutoBackupDispatcher _dispatcher;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<AutoBackupWorkerService> _logger;

    public AutoBackupWorkerService(
        AutoBackupDispatcher dispatcher,
        IServiceProvider serviceProvider,
        ILogger<AutoBackupWorkerService> logger)
    {
        _dispatcher = dispatcher;
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("AutoBackupWorkerService gestartet");

        // Waits asynchronously for the next job; cancelling stoppingToken ends the wait by
        // throwing rather than by finishing the loop.
        await foreach (var request in _dispatcher.Reader.ReadAllAsync(stoppingToken))
        {
            // Catching per job keeps one failure from ending the whole worker loop.
            try
            {
                await ProcessJobAsync(request, stoppingToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "AutoBackup-Job fehlgeschlagen: User={UserKey}, Trigger={Trigger}",
                    request.UserKey,
                    request.Trigger);
            }
        }

        _logger.LogInformation("AutoBackupWorkerService beendet");
    }

    private async Task ProcessJobAsync(AutoBackupRequest request, CancellationToken ct)
    {
        // The scope is disposed when this method returns, whether the upload succeeds or throws.
        using var scope = _serviceProvider.CreateScope();
        var autoBackup = scope.ServiceProvider.GetRequiredService<AutoBackup>();

        // Only UserKey drives the upload; Trigger appears only in the logs.
        await autoBackup.UploadStagedFilesToS3Async(request.UserKey, ct);
        _logger.LogDebug(
            "AutoBackup-Job abgeschlossen: User={UserKey}, Trigger={Trigger}",
            request.UserKey,
            request.Trigger);
    }
}
