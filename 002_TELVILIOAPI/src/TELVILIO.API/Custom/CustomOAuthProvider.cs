/*
 * Issues OAuth tokens for the resource-owner password grant. GrantResourceOwnerCredentials unpacks
 * a composite username, calls AuthManager.Login, maps failures to messages and builds a claims
 * ticket. It also saves the login result in the OWIN context, and TokenEndpoint reads it back to
 * add user fields to the token JSON. The claim names chosen here are the ones read by
 * AppOAuthBearerAuthenticationProvider and HangFireAuthorizationFilter.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Owin.Security.OAuth;
using System.Security.Claims;
using Microsoft.Owin.Security;

using TELVILIO.Manager;
using TELVILIO.Manager.Models;
namespace TELVILIO.API.Custom
{
    public class CustomOAuthProvider : OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// Every client is validated without checking any client ID or secret; only the user
        /// credentials decide whether a token is issued.
        /// </summary>
        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            context.Validated();
            return Task.FromResult<object>(null);
        }

        public override Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // cek member
            if (string.IsNullOrEmpty(context.UserName) || string.IsNullOrEmpty(context.Password))
            {
                // SetError without Validated means no token is issued and the endpoint answers
                // with an invalid_grant error.
                context.SetError("invalid_grant", "Masukkan username dan password !");
                return Task.FromResult<object>(null);
            }

            // unpack username
            var strSplitter = context.UserName.Split('#');
            // A name with no '#' gets the same message as a wrong password.
            if (strSplitter.Length < 2)
            {
                context.SetError("invalid_grant", "Username atau password kamu salah !");
                return Task.FromResult<object>(null);
            }


            // auth login
            var username = strSplitter[0];
            var memberKode = strSplitter[1];
            // The device is taken only when there are exactly three parts; "user1#M01" or a
            // four-part name leaves it null.
            var deviceId = strSplitter.Length == 3 ? strSplitter[2] : null;

            // The header may be missing, in which case null is passed on.
            var userAgent = context.Request.Headers["User-Agent"];

            var authManager = new AuthManager();
            var loginResult = authManager.Login(new LoginRequest()
            {
                Username = username,
                Password = context.Password,
                MemberKode = memberKode,
                ClientIp = context.Request.RemoteIpAddress,
                DeviceId = deviceId,
                UserAgent = userAgent
            });

            // A non-null error code means the login failed, and the code is mapped to a
            // user-facing message; codes not listed fall back to the generic credentials message.
            if (loginResult.ErrorCode != null)
            {
                switch ((Manager.Enum.ErrorCodeEnum)loginResult.ErrorCode.Value)
                {
                    case Manager.Enum.ErrorCodeEnum.MemberNotFound:
                        context.SetError("invalid_grant", "Member tidak ditemukan !");
                        break;
                    case Manager.Enum.ErrorCodeEnum.UsernamePasswordInvalid:
                        context.SetError("invalid_grant", "Username atau password kamu salah !");
                        break;
                    case Manager.Enum.ErrorCodeEnum.MaxClientConnected:
                        context.SetError("invalid_grant", "Device yang terhubung sudah maksimal, silahkan hubungi administrator !");
                        break;
                    case Manager.Enum.ErrorCodeEnum.UserIsNotActive:
                        context.SetError("invalid_grant", "User ini sudah tidak aktif !");
                        break;
                    default:
                        context.SetError("invalid_grant", "Username atau password kamu salah !");
                        break;
                }

                return Task.FromResult<object>(null); ;
            }



            // Numeric IDs are stored as strings. The bearer provider parses them back with
            // TryParse, so an empty string from a null value simply stays unset there.
            var identity = new ClaimsIdentity("JWT");
            identity.AddClaim(new Claim("memberID", loginResult.MemberID.ToString()));
            identity.AddClaim(new Claim("userID", loginResult.UserID.ToString()));
            identity.AddClaim(new Claim("roleID", loginResult.RoleID.ToString()));
            identity.AddClaim(new Claim("roleCode", loginResult.RoleCode));
            identity.AddClaim(new Claim("roleName", loginResult.RoleName));
            identity.AddClaim(new Claim("userName", loginResult.UserName));
            identity.AddClaim(new Claim("memberCode", loginResult.MemberCode));
            identity.AddClaim(new Claim("siswaID", loginResult.SiswaID.ToString()));
            identity.AddClaim(new Claim("pengajarID", loginResult.PengajarID.ToString()));
            identity.AddClaim(new Claim("cabangID", loginResult.CabangID.ToString()));
            identity.AddClaim(new Claim("uniqueCode", loginResult.UniqueCode.ToString()));

            var tokenIssuedUtcDate = DateTime.UtcNow;
            // The ticket expiry is seven days from issue, the same span as
            // AccessTokenExpireTimeSpan in Startup.
            var authTicket = new AuthenticationTicket(identity, new AuthenticationProperties()
            {
                IssuedUtc = tokenIssuedUtcDate,
                IsPersistent = true,
                ExpiresUtc = tokenIssuedUtcDate.AddDays(7)
            });

            // TokenEndpoint reads this back under the same key later in the same token request.
            context.OwinContext.Set("loginInfo", loginResult);
            context.Validated(authTicket);
            return Task.FromResult<object>(null);
        }

        public override Task TokenEndpointResponse(OAuthTokenEndpointResponseContext context)
        {
            return base.TokenEndpointResponse(context);
        }

        /// <summary>
        /// Adds user details from the saved login result as extra fields in the token response
        /// JSON. When nothing was saved, the response is left unchanged.
        /// </summary>
        public override Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            var authInfo = context.OwinContext.Get<UserSessionVM>("loginInfo");
            if (authInfo == null)
            {
                return base.TokenEndpoint(context);
            }

            context.AdditionalResponseParameters.Add("userName", authInfo.UserName);
            context.AdditionalResponseParameters.Add("fullName", authInfo.FullName);
            context.AdditionalResponseParameters.Add("roleCode", authInfo.RoleCode);
            context.AdditionalResponseParameters.Add("roleName", authInfo.RoleName);
            context.AdditionalResponseParameters.Add("memberID", authInfo.MemberID);
            context.AdditionalResponseParameters.Add("memberCode", authInfo.MemberCode);
            context.AdditionalResponseParameters.Add("siswaID", authInfo.SiswaID);
            context.AdditionalResponseParameters.Add("pengajarID", authInfo.PengajarID);
            context.AdditionalResponseParameters.Add("cabangID", authInfo.CabangID);
            context.AdditionalResponseParameters.Add("uniqueCode", authInfo.UniqueCode);
            context.AdditionalResponseParameters.Add("tipe", authInfo.Tipe);
            return base.TokenEndpoint(context);
        }
    }
}
