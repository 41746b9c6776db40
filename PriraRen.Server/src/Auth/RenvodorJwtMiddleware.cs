using PriraRen.Server.ContentModel;
using Microsoft.EntityFrameworkCore;

namespace PriraRen.Server.Auth;

/// <summary>
/// Resolves the Bearer token of a request into its Benutzer, loaded (tracked) through the request's
/// own context and given the token's encryption key, and puts it into HttpContext.Items["User"].
/// An invalid or expired token leaves the request without a user.
/// </summary>
public class RenvodorJwtMiddleware
{
    private readonly RequestDelegate _next;

    public RenvodorJwtMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, IApplicationDbContext db, JwtUtils jwtUtils)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            var token = header["Bearer ".Length..].Trim();
            var userId = jwtUtils.ValidateJwtToken(token);
            var user = userId == null ? null : await db.Benutzers.FirstOrDefaultAsync(b => b.Id == userId, context.RequestAborted);
            if (user != null)
            {
                user.EncryptionKey = jwtUtils.GetEncKeyFromToken(token);
                context.Items["User"] = user;
            }
        }

        await _next(context);
    }
}
