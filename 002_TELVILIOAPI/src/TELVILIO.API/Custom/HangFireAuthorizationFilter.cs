/*
 * Lets someone open the Hangfire dashboard only when the current request's user is authenticated
 * and carries a roleCode claim equal to "A".
 */
using Hangfire.Annotations;
using Hangfire.Dashboard;
using System.Security.Claims;
using System.Web;

namespace TELVILIO.API.Custom
{
    public class HangFireAuthorizationFilter : IDashboardAuthorizationFilter
    {
        public bool Authorize([NotNull] DashboardContext context)
        {
            return HttpContext.Current.User.Identity.IsAuthenticated && (HttpContext.Current.User as ClaimsPrincipal)?.HasClaim("roleCode", "A") == true;
        }
    }
}
