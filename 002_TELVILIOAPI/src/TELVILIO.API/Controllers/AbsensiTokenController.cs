/*
 * Exposes three authenticated attendance-token endpoints that resolve the caller from the action
 * context and hand the work to one AbsensiTokenManager created with the controller. Two endpoints
 * issue a token: one with an empty request, and one for a streaming schedule after confirming the
 * caller has no attendance record for it yet. The third redeems a token. On every path a null
 * manager result becomes an ApiException, and any other result is wrapped in a 200 ApiResponse.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Net;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using TELVILIO.Common.Models;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.API.Custom;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class AbsensiTokenController : ApiController
    {
        private readonly AbsensiTokenManager absensiTokenManager;

        public AbsensiTokenController()
        {
            absensiTokenManager = new AbsensiTokenManager();
        }

        [Route("~/api/absensitoken/generate")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<AbsensiTokenViewDTO>))]
        public async Task<IHttpActionResult> GenerateToken()
        {
            var resp = new ApiResponse<AbsensiTokenViewDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            
            // Passes a new generate request with no client-supplied fields, so only the current
            // user differs between calls.
            var result = absensiTokenManager.GenerateToken(new AbsensiTokenGenerateDTO(), currentUser);
            
            if (result == null)
            {
                throw new ApiException("Failed to generate token");
            }

            resp.StatusCode = 200;
            resp.Message = "Token generated successfully";
            resp.Data = result;

            return new IDEActionResult<ApiResponse<AbsensiTokenViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/absensitoken/generate-seminar")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<AbsensiTokenViewDTO>))]
        public async Task<IHttpActionResult> GenerateTokenSeminar([FromBody] AbsensiTokenGenerateDTO request)
        {
            var resp = new ApiResponse<AbsensiTokenViewDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            
            var absensiManager = new AbsensiManager();
            // Counts attendance rows matching the caller's user, student and member IDs for the
            // requested schedule. Any count above zero rejects the request before a token is
            // generated.
            var count = absensiManager.Count(currentUser.UserID, currentUser.SiswaID, currentUser.MemberID, request.JadwalStreamingID);
            if (count > 0)
            {
                throw new ApiException("Kamu sudah melakukan absensi sebelumnya.");
            }
            
            var result = absensiTokenManager.GenerateToken(request, currentUser);
            if (result == null)
            {
                throw new ApiException("Failed to generate token");
            }

            resp.StatusCode = 200;
            resp.Message = "Token generated successfully";
            resp.Data = result;

            return new IDEActionResult<ApiResponse<AbsensiTokenViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/absensitoken/use")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> UseToken([FromBody] AbsensiTokenUseDTO value)
        {
            var resp = new ApiResponse<AbsensiTokenViewDTO>();
            // Rejects a missing body or an empty token before the user is resolved, so the manager
            // never receives a null DTO or a blank token.
            if (value == null || string.IsNullOrEmpty(value.Token))
                throw new ApiException("Bad Request - Token is required");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Runs the synchronous manager call on a thread-pool thread. A null result means the
            // token was not accepted and is reported as "Invalid token".
            var result = await Task.Run(() => absensiTokenManager.UseToken(value, currentUser));
            
            if (result == null)
            {
                throw new ApiException("Invalid token");
            }

            resp.StatusCode = 200;
            resp.Message = "Token used successfully";
            resp.Data = result;

            return new IDEActionResult<ApiResponse<AbsensiTokenViewDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
