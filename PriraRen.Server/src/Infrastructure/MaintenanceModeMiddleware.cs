using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;

namespace PriraRen.Server.Infrastructure;

/// <summary>
/// While maintenance is active, answers API requests that are not allow-listed with 503, Retry-After
/// and a MaintenanceModeErrorDto. Maintenance admins and everything outside /api (the client's own
/// files, which show the maintenance screen) pass.
/// </summary>
public class MaintenanceModeMiddleware
{
    private readonly RequestDelegate _next;

    public MaintenanceModeMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, MaintenanceModeService maintenanceModeService)
    {
        if (context.Request.Path.StartsWithSegments("/api")
            && await maintenanceModeService.ShouldBlockRequestAsync(context, context.RequestAborted)
            && !await maintenanceModeService.IsMaintenanceAdminAsync(context.Items["User"] as Benutzer))
        {
            var error = await maintenanceModeService.CreateErrorDtoAsync(context.RequestAborted);
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            if (error.RetryAfterSeconds.HasValue)
            {
                context.Response.Headers.RetryAfter = error.RetryAfterSeconds.Value.ToString();
            }
            await context.Response.WriteAsJsonAsync(error, context.RequestAborted);
            return;
        }

        await _next(context);
    }
}
