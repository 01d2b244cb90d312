/*
 * Serves list, read, create, update and delete endpoints for TahunAjarDTO records through
 * TahunAjarManager, each wrapping its outcome in an ApiResponse sent through IDEActionResult. The
 * caller resolved by CustomAuthorize.GetCurrentUser supplies MemberID for scoping and UserID for
 * the audit fields. Writes call the manager directly, without a TransactionScope, and a row count
 * below 1 is turned into an ApiException. Delete is two calls: Delete(id), then Save, whose
 * returned count decides success.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class TahunAjarController : ApiController
    {
        private readonly TahunAjarManager tahunAjarManager;
        /// <summary>
        /// Web API builds a controller per request, so each request gets a fresh TahunAjarManager.
        /// </summary>
        public TahunAjarController()
        {
            tahunAjarManager = new TahunAjarManager();
        }

        // GET
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TahunAjarDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            ApiResponse<ApiResponseList<TahunAjarDTO>> resp = new ApiResponse<ApiResponseList<TahunAjarDTO>>();
            // Only this fixed condition is sent to the manager; no request filters or role limits
            // are added here.
            Expression<Func<TahunAjarDTO, bool>> where = c => c.TahunAjaranID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            // Sort is passed as "SortCol SortDir", with Skip and PageSize taken straight from the
            // request.
            var data = await Task.Run(() => { return tahunAjarManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered); });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            // Both counts come from the manager's out parameters, and the page fields fall back to
            // 0 when the request is null.
            resp.Data = new ApiResponseList<TahunAjarDTO>
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<TahunAjarDTO>>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );
        }


        // GET by Id
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TahunAjarDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<TahunAjarDTO> resp = new ApiResponse<TahunAjarDTO>();
            // An id of 0 is rejected before any lookup.
            if (id == 0)
                throw new ApiException("Bad Request");
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await Task.Run(() => { return tahunAjarManager.GetById(id, currentUser.MemberID); });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;


            return new IDEActionResult<ApiResponse<TahunAjarDTO>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        // POST
        [HttpPost]
        [ResponseType(typeof(ApiResponse<TahunAjarDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] TahunAjarDTO value)
        {
            ApiResponse<TahunAjarDTO> resp = new ApiResponse<TahunAjarDTO>();
            if (value == null)
                throw new ApiException("Bad Request");
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Both audit fields are set to the creator, and MemberID is forced to the caller's
            // member regardless of the body.
            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            int result = await Task.Run(() => { return tahunAjarManager.Create(value); });
            if (result < 1)
                throw new ApiException("No row affected");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TahunAjarDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.OK
                    );
        }

        // PUT
        [HttpPut]
        [ResponseType(typeof(ApiResponse<TahunAjarDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] TahunAjarDTO value)
        {
            ApiResponse<TahunAjarDTO> resp = new ApiResponse<TahunAjarDTO>();
            if (value == null)
                throw new ApiException("Bad Request");
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Existence is checked within the caller's member, and a miss returns 404 in both the
            // body and the HTTP status.
            var data = tahunAjarManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<TahunAjarDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.NotFound
                    );
            }
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            // The key is copied from the stored record, so the body's id is ignored; route id 5,
            // once found, sets TahunAjaranID to 5.
            value.TahunAjaranID = data.TahunAjaranID;
            int result = await Task.Run(() => { return tahunAjarManager.Update(value); });
            if (result < 1)
                throw new ApiException("No row affected");
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TahunAjarDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.OK
                    );
        }

        // DELETE
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<TahunAjarDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<TahunAjarDTO> resp = new ApiResponse<TahunAjarDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = tahunAjarManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<TahunAjarDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.NotFound
                    );
            }
            // Delete's own return value is not used; success is judged by the count that Save
            // returns.
            tahunAjarManager.Delete(id);

            int result = await Task.Run(() => { return tahunAjarManager.Save(); });
            // A count below 1 means nothing was removed, which is reported as an ApiException.
            if (result < 1)
                throw new ApiException("No row affected");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TahunAjarDTO>>
                (
                    Request,
                    resp,
                    HttpStatusCode.OK
                );
        }
    }
}
