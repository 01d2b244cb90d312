/*
 * Exposes user account endpoints over ASP.NET Web API: password change by session or by reset
 * token, profile and passing updates, reset requests that send a link or code by WhatsApp or
 * email, token checks, profile-completeness checks, and password and device resets for another
 * username within the caller's member. Each action validates the body, fills identity fields from
 * the authenticated caller through CustomAuthorize.GetCurrentUser, delegates the data work to
 * UserManager, and wraps the outcome in an ApiResponse returned through IDEActionResult. Put and
 * PutByToken both run the shared ChangePassword method, which picks the identity source by its
 * resetPass flag. Writes that must succeed together run inside a TransactionScope that flows
 * across awaits.
 */
#region 

using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Addon.Global;
using TELVILIO.Common;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;

#endregion

namespace TELVILIO.API.Controllers
{
    /// <summary>
    /// Class-level Authorize requires an authenticated caller for every action; only the actions
    /// marked AllowAnonymous (token-based password change, both reset requests, the token check and
    /// the OTP request) opt out.
    /// </summary>
    [Authorize]
    public class UserController : ApiController
    {
        private readonly UserManager userManager;
        private readonly CacheService cacheService;
        private readonly NotificationService notificationService;
        /// <summary>
        /// The three services are created here rather than injected; Web API builds a new
        /// controller per request, so each request works with its own instances.
        /// </summary>
        public UserController()
        {
            userManager = new UserManager();
            cacheService = new CacheService();
            notificationService = new NotificationService();
        }

        /// <summary>
        /// Shared core of both password-change routes. With resetPass false the user comes from the
        /// authenticated caller and the old password must match; with resetPass true the identity
        /// is rebuilt from the reset token and the member cache, and the old-password check is
        /// skipped. Either way the user must exist in UserManager before the new password is hashed
        /// and written, and the method answers with NotFound, body status 902, or Success.
        /// </summary>
        public async Task<IHttpActionResult> ChangePassword(ChangePasswordDTO value, bool resetPass = false)
        {
            ApiResponse<ChangePasswordDTO> resp = new ApiResponse<ChangePasswordDTO>();

            // A null body is rejected by throwing ApiException rather than by returning an
            // ApiResponse.
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            if (resetPass)
            {
                // A null or empty Token goes to the else branch and gets the same NotFound reply
                // as an unknown token, so the two cases look identical to the client.
                if (!String.IsNullOrEmpty(value.Token))
                {
                    var userRslt = await Task.Run(() =>
                    {
                        // The token is checked together with the member code; the third argument
                        // is false here, whereas the standalone CheckTokenReset endpoint passes
                        // true.
                        return userManager.CheckTokenReset(value.Token, value.MemberCode, false);
                    });

                    if (userRslt == null)
                    {
                        resp.StatusCode = (int)HttpStatusCode.NotFound;
                        resp.Message = "Data Not Found";
                        return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.NotFound);
                    }

                    // The member code is upper-cased before the cache lookup, so abc and ABC
                    // resolve to the same cached member.
                    var cachedMember = await cacheService.GetCacheMemberByKode(value.MemberCode.ToUpper());
                    var member = cachedMember;
                    // UserName and MemberID come from the token row and the cached member,
                    // overwriting whatever the client sent, and UpdatedBy is set to the token
                    // row's CreatedBy.
                    value.UserName = userRslt.Username;
                    value.MemberID = member.MemberID;
                    value.UpdatedBy = userRslt.CreatedBy;
                }
                else
                {
                    resp.StatusCode = (int)HttpStatusCode.NotFound;
                    resp.Message = "Data Not Found";
                    return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.NotFound);
                }
            }
            else
            {
                // In the session path all three identity fields are overwritten from the caller,
                // so the body cannot choose which user is changed.
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                value.UserName = currentUser.UserName;
                value.MemberID = currentUser.MemberID;
                value.UpdatedBy = currentUser.UserID;
            }

            // This lookup runs in both paths and confirms that the username exists within that
            // member before anything is written.
            var rslt = userManager.GetByUsername(value.UserName, value.MemberID);
            if (rslt == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            // The stored Password is compared with Encryptor.ToMD5 of PasswordLama, so stored
            // values must already be in that hashed form. A mismatch is reported with HTTP 200 and
            // the custom StatusCode 902 in the body, not with an HTTP error code.
            if (!resetPass && rslt.Password != Encryptor.ToMD5(value.PasswordLama))
            {
                resp.StatusCode = 902;
                resp.Message = "Password lama salah";
                return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.OK);
            }

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaits and the Task.Run delegate, so the password update and the token removal share
            // one transaction; if Complete is not reached, as when the ApiException below is
            // thrown, disposing the scope rolls back the enlisted work.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // PasswordBaru is replaced in place with its hash before the DTO goes to
                // UserManager.ChangePassword, so the manager receives the hashed value.
                value.PasswordBaru = Encryptor.ToMD5(value.PasswordBaru);
                var rsltCoa = await Task.Run(() =>
                {
                    return userManager.ChangePassword(value);
                });

                // A return value below 1 is taken as no row updated; the throw leaves the scope
                // without Complete.
                if (rsltCoa < 1)
                    throw new ApiException("No row affected");

                // The reset token is removed only in the token path and only after a successful
                // write, so a failed write never removes it.
                if (resetPass)
                {
                    await userManager.RemoveUserReset(value.Token);
                }

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.OK);
        }


        [Route("~/api/user/change-password")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<ChangePasswordDTO>))]
        public async Task<IHttpActionResult> Put([FromBody]ChangePasswordDTO value)
        {
            // Task.Run given an async delegate returns the inner task unwrapped, so rslt is the
            // IHttpActionResult that ChangePassword produces with resetPass false.
            var rslt = await Task.Run(() =>
            {
                return ChangePassword(value);
            });
            return rslt;
        }

        [AllowAnonymous]
        [Route("~/api/user/change-password-bytoken")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<ChangePasswordDTO>))]
        public async Task<IHttpActionResult> PutByToken([FromBody]ChangePasswordDTO value)
        {
            // Same wrapper with resetPass true, so the identity comes from Token and MemberCode in
            // the body instead of from the caller's session.
            var rslt = await Task.Run(() =>
            {
                return ChangePassword(value, true);
            });
            return rslt;
        }

        [Route("~/api/user/profile")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<ProfileDTO>))]
        public async Task<IHttpActionResult> PutProfile([FromBody]ProfileDTO value)
        {
            ApiResponse<ProfileDTO> resp = new ApiResponse<ProfileDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The caller's UserID, MemberID and RoleCode overwrite the body values, so the
                // update always targets the caller; a null UserID becomes 0 through
                // GetValueOrDefault.
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                value.UserID = currentUser.UserID.GetValueOrDefault();
                value.RoleCode = currentUser.RoleCode;

                var rsltCoa = await Task.Run(() =>
                {
                    return userManager.ChangeProfile(value);
                });

                // ChangeProfile must report at least one affected row, otherwise the throw leaves
                // the scope uncompleted.
                if (rsltCoa < 1)
                    throw new ApiException("No row affected");

                scope.Complete();
            }
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<ProfileDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [AllowAnonymous]
        [Route("~/api/user/reset-password")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<UserResetPassDTO>))]
        public async Task<IHttpActionResult> ResetPassword([FromBody]UserResetPassDTO value)
        {
            ApiResponse<UserResetPassDTO> resp = new ApiResponse<UserResetPassDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // The returned record supplies MemberCode, Nama, NomorHP and Token for the message; a
            // null result aborts with ApiException and nothing is sent.
            var rslt = await userManager.RequestResetPassword(value);

            if (rslt == null)
                throw new ApiException("No row affected");

            string urlWeb = string.Empty;
            // Without a client URL the base is read from the app setting named baseUrlWeb plus the
            // member code, then reset/ is appended; for member code M01 the key is baseUrlWebM01.
            if (string.IsNullOrEmpty(value.Url))
            {
                urlWeb = ConfigurationManager.AppSettings["baseUrlWeb" + rslt.MemberCode].ToString() + "reset/";
            }
            else
            {
                urlWeb = value.Url;
            }
            // The token is appended directly to the base, so a client-supplied Url must already
            // end where the token belongs, as the configured base does with reset/.
            string message = String.Format("Halo {0}, klik link ini untuk reset password kamu {1}", rslt.Nama, urlWeb + rslt.Token);
            // The +62 prefix is put in front of NomorHP exactly as the record stores it.
            await notificationService.WhatsappSendAsync("+62" + rslt.NomorHP, message, null, null);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            // Only a masked number is returned: the first four characters of the number the client
            // sent, not the stored one, followed by six asterisks, so 081234567890 becomes
            // 0812******.
            resp.Data = new UserResetPassDTO()
            {
                NomorHP = value.NomorHP.Substring(0, 4) + "******"
            };
            return new IDEActionResult<ApiResponse<UserResetPassDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [AllowAnonymous]
        [Route("~/api/user/v2/reset-password")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<UserResetPassResponseDTO>))]
        public async Task<IHttpActionResult> ResetPassword2([FromBody]UserResetPassDTO value)
        {
            ApiResponse<UserResetPassResponseDTO> resp = new ApiResponse<UserResetPassResponseDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // The v2 result carries IsValid, NomorHP, Email, Message and WaBlasToken, and becomes
            // the response Data below.
            var rslt = await userManager.RequestResetPassword2(value);

            if (rslt == null)
                throw new ApiException("No row affected");

            // Nothing is sent when IsValid is false, yet the action still answers Success with the
            // result as Data.
            if (rslt.IsValid)
            {
                try
                {
                    // A null UseWhatsapp counts as false, so email is the default channel;
                    // WhatsApp goes through a new ClientService using the result's WaBlasToken,
                    // while email uses the request's MemberCode.
                    if (value.UseWhatsapp.GetValueOrDefault())
                    {
                        var waBlasServ = new ClientService();
                        await waBlasServ.WaBlasSendAsync(rslt.NomorHP, rslt.Message, null, rslt.WaBlasToken);
                    }
                    else
                    {
                        await notificationService.EmailSend(new EmailDTO()
                        {
                            To = rslt.Email,
                            Subject = "Lupa Password",
                            Body = rslt.Message,
                            MemberKode = value.MemberCode
                        });
                    }
                }
                catch (Exception)
                {
                    // Any failure from either channel is replaced by a single ApiException with a
                    // fixed message, and the original exception is not kept.
                    throw new ApiException("Gagal mengirim kode verifikasi !");
                }
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<UserResetPassResponseDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [AllowAnonymous]
        [Route("~/api/user/check-token-reset")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<UserResetPassDTO>))]
        public async Task<IHttpActionResult> CheckTokenReset([FromBody]UserResetPassDTO value)
        {
            ApiResponse<UserResetPassDTO> resp = new ApiResponse<UserResetPassDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var rslt = await Task.Run(() =>
            {
                // Unlike the call inside ChangePassword, this check passes true as the third
                // argument.
                return userManager.CheckTokenReset(value.Token, value.MemberCode, true);
            });

            // An unknown token gives NotFound; a valid one gives Success with no Data, so the
            // reply only signals validity.
            if (rslt == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<UserResetPassDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<UserResetPassDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/user/check-completed-profile")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<CheckCompletedProfileDTO>))]
        public async Task<IHttpActionResult> CheckCompletedProfile()
        {
            ApiResponse<CheckCompletedProfileDTO> resp = new ApiResponse<CheckCompletedProfileDTO>();

            // Completeness is checked for the caller's own UserID only; the result is returned as
            // Data.
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var rslt = await Task.Run(() =>
            {
                return userManager.CheckCompletedProfile(currentUser.UserID);
            });

            resp.Data = rslt;
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<CheckCompletedProfileDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same as CheckCompletedProfile except that it calls UserManager.CheckCompletedProfile2.
        /// </summary>
        [Route("~/api/user/check-completed-profile2")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<CheckCompletedProfileDTO>))]
        public async Task<IHttpActionResult> CheckCompletedProfile2()
        {
            ApiResponse<CheckCompletedProfileDTO> resp = new ApiResponse<CheckCompletedProfileDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var rslt = await Task.Run(() =>
            {
                return userManager.CheckCompletedProfile2(currentUser.UserID);
            });

            resp.Data = rslt;
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<CheckCompletedProfileDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/user/passing")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<ProfileDTO>))]
        public async Task<IHttpActionResult> PutPassing([FromBody]UserPassingDTO req)
        {
            ApiResponse<UserPassingDTO> resp = new ApiResponse<UserPassingDTO>();

            if (req == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The caller's UserID overrides the body, with null becoming 0; ChangePassing then
            // runs synchronously and a count below 1 throws.
            req.UserID = currentUser.UserID.GetValueOrDefault();

            var rsltCoa = userManager.ChangePassing(req);

            if (rsltCoa < 1)
                throw new ApiException("No row affected");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<UserPassingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/user/passing")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ProfileDTO>))]
        public async Task<IHttpActionResult> GetPassing()
        {
            ApiResponse<UserPassingDTO> resp = new ApiResponse<UserPassingDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Reads the passing data of the caller, a null UserID becoming 0, and returns whatever
            // the manager yields as Data.
            resp.Data = await userManager.GetPassing(currentUser.UserID.GetValueOrDefault());
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<UserPassingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/user/reset-password")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<ChangePasswordDTO>))]
        public async Task<IHttpActionResult> PutResetPassword([FromBody]ChangePasswordDTO value)
        {
            ApiResponse<ChangePasswordDTO> resp = new ApiResponse<ChangePasswordDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // A caller whose RoleCode is exactly S gets 403 with an empty ApiResponse, since
            // neither StatusCode nor Message is set on that path.
            if (currentUser.RoleCode == "S")
            {
                return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.Forbidden);
            }
            // MemberID is forced to the caller's member, so the target username is looked up and
            // reset only within that member.
            value.MemberID = currentUser.MemberID;

            var usr = userManager.GetByUsername(value.UserName, value.MemberID);
            if (usr == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            // The DTO reaches ResetPassword with only MemberID changed by this action; a count
            // below 1 throws.
            var rslt = userManager.ResetPassword(value);

            if (rslt < 1)
                throw new ApiException("No row affected");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<ChangePasswordDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/user/reset-devices")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<ChangePasswordDTO>))]
        public async Task<IHttpActionResult> PutResetDevices([FromBody]UserDTO value)
        {
            ApiResponse resp = new ApiResponse();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Same S-role guard as PutResetPassword, answered with the non-generic ApiResponse.
            if (currentUser.RoleCode == "S")
            {
                return new IDEActionResult<ApiResponse>(Request, resp, HttpStatusCode.Forbidden);
            }
            value.MemberID = currentUser.MemberID;

            var usr = userManager.GetByUsername(value.Username, value.MemberID);
            if (usr == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse>(Request, resp, HttpStatusCode.NotFound);
            }

            // The result of RemovetUserDevice is not checked, so Success is reported once the
            // username exists within the caller's member.
            await userManager.RemovetUserDevice(value.Username, value.MemberID);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/user/bybearer")]
        [HttpGet]
        public async Task<IHttpActionResult> GetByBearer()
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // GetByUserID is called synchronously, and whatever it returns, including null, goes
            // out as Data with Success.
            var rslt = userManager.GetByUserID(currentUser.UserID);

            var resp = new ApiResponse<UserDTO>()
            {
                StatusCode = (int)HttpStatusCode.OK,
                Message = "Success",
                Data = rslt
            };
            return new IDEActionResult<ApiResponse<UserDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [AllowAnonymous]
        [Route("~/api/user/otp-password")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<UserResetPassResponseDTO>))]
        public async Task<IHttpActionResult> OtpPassword([FromBody]UserResetPassDTO value)
        {
            ApiResponse<UserResetPassResponseDTO> resp = new ApiResponse<UserResetPassResponseDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // Runs the same RequestResetPassword2 as the v2 reset endpoint but sends no WhatsApp
            // message or email; the full result, IsValid included, is returned as Data.
            var rslt = await userManager.RequestResetPassword2(value);

            if (rslt == null)
                throw new ApiException("No row affected");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<UserResetPassResponseDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
