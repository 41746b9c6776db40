using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;

namespace PriraRen.Server.Jobs;

/// <summary>
/// Hourly, on the web instance: deletes accounts registered more than 7 days ago that were never
/// activated (legacy accounts excepted). Such accounts cannot sign in, so they hold no data.
/// </summary>
public class DeleteUnactivatedAccountsAction : ScopedIntervalJob
{
    public DeleteUnactivatedAccountsAction(IServiceProvider services, ILogger<DeleteUnactivatedAccountsAction> logger)
        : base(services, logger)
    {
    }

    protected override TimeSpan NextDelay() => TimeSpan.FromHours(1);

    protected override Task RunAsync(IServiceProvider services, CancellationToken ct)
    {
        if (ElectronService.Instance.IsElectronActive)
        {
            return Task.CompletedTask;
        }

        var db = services.GetRequiredService<IApplicationDbContext>();
        var cutoff = DateTimeOffset.Now.AddDays(-7);
        // Created is a DateTimeOffset, which SQLite cannot compare, so the date is checked in memory.
        foreach (var benutzer in db.Benutzers.Where(b => !b.AccountActivated && !b.IsLegacyAccount).AsEnumerable()
                     .Where(b => b.Created < cutoff).ToList())
        {
            db.Remove(benutzer);
        }
        db.SaveChanges();
        return Task.CompletedTask;
    }
}
