/*
 * Authenticated Web API endpoints list, add and delete bank settings for the calling user. Every
 * action reads that user from the action context through CustomAuthorize, calls PengaturanManager,
 * and wraps the result in an ApiResponse that IDEActionResult returns with HTTP 200. Failures
 * surface as a thrown ApiException rather than as an error response built here.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

using Newtonsoft.Json;
using TELVILIO.API.Custom;
using TELVILIO.Manager.Models;
using TELVILIO.Manager;
using TELVILIO.Common.Models;
using TELVILIO.Common.Http;
using TELVILIO.Common.Exceptions;
using System.Net;
using System.Collections.Generic;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class PengaturanBankController : ApiController
    {
        /// <summary>
        /// Built in the constructor, so each controller instance gets its own manager.
        /// </summary>
        private readonly PengaturanManager PengaturanManager;

        public PengaturanBankController()
        {
            PengaturanManager = new PengaturanManager();
        }

        [Route("~/api/PengaturanBank/pengaturan")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PengaturanBankViewDTO>))]
        public async Task<IHttpActionResult> GetById()
        {
            var resp = new ApiResponse<List<PengaturanBankViewDTO>>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // No id is taken from the route; the list is chosen by the caller's MemberID alone.
            var q = PengaturanManager.GetListBank(currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<List<PengaturanBankViewDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<PengaturanBankDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] PengaturanBankDTO value)
        {
            var resp = new ApiResponse<PengaturanBankDTO>();

            // A missing or unparsable body arrives as null and is rejected before any user lookup.
            if (value == null) { throw new ApiException("Bad Request"); }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The creator is overwritten with the authenticated UserID, so a client-supplied value
            // never survives.
            value.CreatedBy = currentUser.UserID;

            var q = await Task.Run(() => PengaturanManager.CreateBank(value));

            // The manager returns an affected-row count; 0 means nothing was written and becomes
            // an exception.
            if (q < 1) { throw new ApiException("No row affected"); }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PengaturanBankDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<PengaturanBankDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            var resp = new ApiResponse<PengaturanBankDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The caller's MemberID travels with the id, and a count below 1 is treated as
            // failure.
            var q = PengaturanManager.DeleteBank(id, currentUser.MemberID);

            if (q < 1) { throw new ApiException("No row affected"); }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PengaturanBankDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
