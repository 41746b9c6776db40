using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;

namespace PriraRen.Server.Infrastructure;

/// <summary>
/// Records the signed-in user's last action (at most once a minute), which feeds the statistics of
/// active users. It saves before the request runs, so nothing the request changes is saved with it.
/// </summary>
public class RenvodorActivityMiddleware
{
    private readonly RequestDelegate _next;

    public RenvodorActivityMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, BenutzerService benutzerService)
    {
        if (context.Items["User"] is Benutzer user && DateTimeOffset.Now - user.LastAction > TimeSpan.FromMinutes(1))
        {
            benutzerService.UpdateLastAction(user);
        }

        await _next(context);
    }
}
