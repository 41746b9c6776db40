/*
 * Hands auto-backup jobs from any number of callers to one background reader through a bounded
 * in-memory channel, so callers never wait. Enqueue writes into the channel and logs the result,
 * and the worker drains it through the internal Reader, so jobs reach it only if it reads from the
 * same instance callers write to.
 */
using System.Threading.Channels;

namespace PriraRen.Server.Backup;

/// <summary>
/// Gibt einen AutoBackup-Job an den Worker weiter, ohne zu blockieren.
/// Der <see cref="AutoBackupWorkerService"/> liest die Queue und verarbeitet die Jobs.
/// </summary>
public class AutoBackupDispatcher : IAutoBackupDispatcher
{
    private const int DefaultCapacity = 64;

    private readonly Channel<AutoBackupRequest> _channel;
    private readonly ILogger<AutoBackupDispatcher> _logger;

    public AutoBackupDispatcher(ILogger<AutoBackupDispatcher> logger)
    {
        _logger = logger;
        // Once 64 jobs are waiting, a new write discards the oldest waiting job instead of
        // blocking; SingleWriter false permits concurrent Enqueue calls.
        _channel = Channel.CreateBounded<AutoBackupRequest>(
            new BoundedChannelOptions(DefaultCapacity)
            {
                FullMode = BoundedChannelFullMode.DropOldest,
                SingleReader = true,
                SingleWriter = false,
            });
    }

    /// <summary>
    /// Reiht einen AutoBackup-Auftrag ein.
    /// </summary>
    public bool Enqueue(AutoBackupRequest request)
    {
        if (_channel.Writer.TryWrite(request))
        {
            _logger.LogDebug(
                "AutoBackup-Job enqueued: User={UserKey}, Trigger={Trigger}",
                request.UserKey,
                request.Trigger);
            return true;
        }

        _logger.LogWarning(
            "AutoBackup-Queue voll, Job verworfen: User={UserKey}, Trigger={Trigger}",
            request.UserKey,
            request.Trigger);
        return false;
    }

    internal ChannelReader<AutoBackupRequest> Reader => _channel.Reader;
}
