/*
 * Background job that finds users whose pending e-mail address has passed its expiry time. It
 * removes both the address and its expiry, and it saves all changes with one call per run.
 */
using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Jobs;

/// <summary>
/// Hourly: drops e-mail changes whose confirmation link has expired, as CancelEmailChange does.
/// </summary>
public class ClearExpiredPendingEmailsAction : ScopedIntervalJob
{
    public ClearExpiredPendingEmailsAction(IServiceProvider services, ILogger<ClearExpiredPendingEmailsAction> logger)
        : base(services, logger)
    {
    }

    protected override TimeSpan NextDelay() => TimeSpan.FromHours(1);

    protected override Task RunAsync(IServiceProvider services, CancellationToken ct)
    {
        var db = services.GetRequiredService<IApplicationDbContext>();
        // Expiry is compared with UtcNow, so PendingEmailExpiresAt is read as UTC, and an expiry
        // equal to now already counts as expired. The matches are loaded with ToList before they
        // are changed.
        foreach (var benutzer in db.Benutzers.Where(b => b.PendingEmail != null && b.PendingEmailExpiresAt <= DateTime.UtcNow).ToList())
        {
            benutzer.PendingEmail = null;
            benutzer.PendingEmailExpiresAt = null;
        }
        // SaveChanges runs once per run, also when no user matched.
        db.SaveChanges();
        return Task.CompletedTask;
    }
}
