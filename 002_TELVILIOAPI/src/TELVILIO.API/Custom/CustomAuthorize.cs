/*
 * Helpers for controllers that read the CurrentUser stored by the bearer provider and check its
 * role code.
 */
using TELVILIO.Common.Models;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace TELVILIO.API.Custom
{
    public static class CustomAuthorize
    {
        public static CurrentUser GetCurrentUser(HttpActionContext actionContext)
        {
            var owinContext = actionContext.Request.GetOwinContext();
            // Returns null when the request carried no validated token, because nothing was stored
            // under the key.
            var ticketInfo = owinContext.Get<CurrentUser>("TICKET_INFO");
            return ticketInfo;
        }

        public static bool OnlyAdministrator(HttpActionContext actionContext)
        {
            var owinContext = actionContext.Request.GetOwinContext();
            var ticketInfo = owinContext.Get<CurrentUser>("TICKET_INFO");

            // The ticket must exist; on an unauthenticated request ticketInfo is null and reading
            // RoleCode throws.
            if (ticketInfo.RoleCode == "A")
            {
                return true;
            }

            return false;
        }

        public static bool OnlyAdminAndCabang(HttpActionContext actionContext)
        {
            var owinContext = actionContext.Request.GetOwinContext();
            var ticketInfo = owinContext.Get<CurrentUser>("TICKET_INFO");

            // Four role codes pass this check, and the comparisons are case-sensitive.
            if (ticketInfo.RoleCode == "A" ||
                ticketInfo.RoleCode == "C" ||
                ticketInfo.RoleCode == "CSI" ||
                ticketInfo.RoleCode == "IT")
            {
                return true;
            }

            return false;
        }
    }
}
