/*
 * Extends bearer-token validation so that, once a token is accepted, its claims are copied into a
 * CurrentUser and stored in the OWIN context under "TICKET_INFO". CustomAuthorize reads it from
 * there later in the request.
 */
using TELVILIO.Common.Models;
using Microsoft.Owin.Security.OAuth;
using System.Threading.Tasks;
using System.Security.Claims;

namespace TELVILIO.API.Custom
{
    public class AppOAuthBearerAuthenticationProvider : OAuthBearerAuthenticationProvider
    {
        public override Task RequestToken(OAuthRequestTokenContext context)
        {
            return base.RequestToken(context);
        }

        public override Task ValidateIdentity(OAuthValidateIdentityContext context)
        {
            // The base check runs first; the claims are read only if it marked the context
            // validated.
            var task = base.ValidateIdentity(context);
            if (context.IsValidated)
            {
                // add claim to owin context to use somewhere else
                var ticket = context.Ticket;
                var ticketInfo = new CurrentUser();
                // The five ID claims are dereferenced without null checks, so tokens must carry
                // all of them; CustomOAuthProvider adds every one.
                var userIDClaim = ticket.Identity.FindFirst("userID");
                var memberIDClaim = ticket.Identity.FindFirst("memberID");
                var siswaIDClaim = ticket.Identity.FindFirst("siswaID");
                var pengajarIDClaim = ticket.Identity.FindFirst("pengajarID");
                var cabangIDClaim = ticket.Identity.FindFirst("cabangID");
                ticketInfo.UserName = ticket.Identity.FindFirst("userName")?.Value;
                ticketInfo.RoleCode = ticket.Identity.FindFirst("roleCode")?.Value;
                ticketInfo.UniqueCode = ticket.Identity.FindFirst("uniqueCode")?.Value;

                int userID;
                // A claim value that is not an integer, such as an empty string, fails TryParse
                // and leaves the property at its default.
                if (int.TryParse(userIDClaim.Value, out userID))
                {
                    ticketInfo.UserID = userID;
                }

                int siswaID;
                if (int.TryParse(siswaIDClaim.Value, out siswaID))
                {
                    ticketInfo.SiswaID = siswaID;
                }

                int pengajarID;
                if (int.TryParse(pengajarIDClaim.Value, out pengajarID))
                {
                    ticketInfo.PengajarID = pengajarID;
                }

                int cabangID;
                if (int.TryParse(cabangIDClaim.Value, out cabangID))
                {
                    ticketInfo.CabangID = cabangID;
                }

                int memberID;
                if (int.TryParse(memberIDClaim.Value, out memberID))
                {
                    ticketInfo.MemberID = memberID;
                }

                // Stored per request under the key that CustomAuthorize reads back.
                context.OwinContext.Set("TICKET_INFO", ticketInfo);
            }
            return task;
        }

    }
}
