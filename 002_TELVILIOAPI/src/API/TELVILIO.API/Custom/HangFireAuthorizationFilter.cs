using Hangfire.Annotations;
using Hangfire.Dashboard;
using System.Web;

namespace TELVILIO.API.Custom
{
    public class HangFireAuthorizationFilter : IDashboardAuthorizationFilter
    {
        public bool Authorize([NotNull] DashboardContext context)
        {
            return HttpContext.Current.User.Identity.IsAuthenticated;
        }
    }
}
