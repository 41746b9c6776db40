using PriraRen.Server.ContentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace PriraRen.Server.Auth;

/// <summary>
/// Lets an action run only for a signed-in user (HttpContext.Items["User"], set by
/// RenvodorJwtMiddleware); otherwise answers 401.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class RenvodorAuthorizeAttribute : Attribute, IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (context.HttpContext.Items["User"] is not Benutzer)
        {
            context.Result = new UnauthorizedResult();
        }
    }
}
