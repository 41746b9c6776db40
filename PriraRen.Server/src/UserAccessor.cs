/*
 * Gives services the user that was stored in the current request's Items under "User".
 */
using PriraRen.Server.ContentModel;
using Microsoft.AspNetCore.Http;

namespace PriraRen.Server;
public class UserAccessor : IUserAccessor
{

    private IHttpContextAccessor httpContextAccessor; 
    
    public UserAccessor(IHttpContextAccessor accessor)
    {
        httpContextAccessor = accessor;
    }
    
    /// <summary>
    /// Returns null outside a request or when no Benutzer is stored, whereas
    /// HttpContextExtension.GetBenutzer throws in that case.
    /// </summary>
    public Benutzer GetUser()
    {
        var context = httpContextAccessor.HttpContext;
        Benutzer? result = null;
        if (context != null)
        {
            result = context.Items["User"] as Benutzer;
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }
}
