/*
 * Exposes authorized HTTP endpoints to list, read, create, update and delete cabang records,
 * passing the caller's MemberID from CustomAuthorize.GetCurrentUser into every manager lookup,
 * listing and create. The GET and POST list endpoints both go through GetCabang. It builds a LINQ
 * predicate and narrows it to the caller's own cabang when the role code is "C". It then hands the
 * predicate, with sort, paging and keyword values, to CabangManager.GetByKeyword. Create and
 * update stamp audit and member fields from the current user onto the incoming DTO, and an
 * affected-row count below 1 becomes an ApiException. Put and Delete look the record up first and
 * answer with a 404 envelope when it is not found.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class CabangController : ApiController
    {
        /// <summary>
        /// Created once in the constructor and shared by every action of this controller instance.
        /// </summary>
        private readonly CabangManager cabangManager;

        public CabangController()
        {
            cabangManager = new CabangManager();
        }

        /// <summary>
        /// Shared by both list endpoints, so query-string and body requests give the same paged
        /// result. It reads value's sort and paging fields directly, so it expects a non-null
        /// request.
        /// </summary>
        private async Task<IHttpActionResult> GetCabang(ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<Manager.Models.CabangDTO>>();

            // Starts from a predicate matching every positive ID, so later conditions can be
            // appended with And.
            Expression<Func<Manager.Models.CabangDTO, bool>> where = c => c.CabangID > 0;
            
            //Get logged user
            var user = CustomAuthorize.GetCurrentUser(ActionContext);

            // Role "C" callers see only the single cabang linked to their user and member IDs.
            // Other roles get whatever the manager returns for the member.
            if(user.RoleCode == "C")
            {
                //If logged user only have role cabang, show only data from this cabang (cabang of user's login)
                var currentUser = cabangManager.GetByUserId(user.UserID, user.MemberID);
                where = where.And(x => x.CabangID == currentUser.CabangID);
            }

            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            // The sort string is column and direction joined by one space, e.g. SortCol "CabangID"
            // and SortDir "desc" give "CabangID desc". The manager fills both counts through out
            // parameters, which are then copied into the response envelope.
            var q = cabangManager.GetByKeyword(where,
                value.SortCol + " " + value.SortDir,
                value.Skip, value.PageSize, value.Keyword, user.MemberID, out totalRecords, out totalRecordsFiltered);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            // PageIndex and PageSize echo the request values, falling back to 0.
            resp.Data = new ApiResponseList<Manager.Models.CabangDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<Manager.Models.CabangDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<Manager.Models.CabangDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var res = await GetCabang(value);
            return res;
        }

        [Route("api/cabang/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<Manager.Models.CabangDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            var res = await GetCabang(value);
            return res;
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<Manager.Models.CabangDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<Manager.Models.CabangDTO>();

            // An ID of 0 is rejected as a bad request before any lookup.
            if (id == 0)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The lookup passes the caller's MemberID. Data is returned as the manager gives it,
            // so it may be null while the status is still 200.
            var q = cabangManager.GetById(id, currentUser.MemberID);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<Manager.Models.CabangDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<Manager.Models.CabangDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] Manager.Models.CabangDTO value)
        {
            var resp = new ApiResponse<Manager.Models.CabangDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

                // Audit and ownership fields are overwritten from the logged-in user, so any
                // values sent in the body for them are replaced.
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var status = cabangManager.Create(value);

                // Create returns an affected-row count, and anything below 1 becomes an
                // ApiException instead of a success response.
                if (status < 1)
                    throw new ApiException("No row affected");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<Manager.Models.CabangDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<Manager.Models.CabangDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] Manager.Models.CabangDTO value)
        {
            var resp = new ApiResponse<Manager.Models.CabangDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The record is looked up with the caller's MemberID. When GetById returns null, a 404
            // envelope is returned and no update runs.
            var q = cabangManager.GetById(id, currentUser.MemberID);
            if (q == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";

                return new IDEActionResult<ApiResponse<Manager.Models.CabangDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across
            // awaits. If the exception below is thrown before Complete, disposing the scope rolls
            // the work back.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                
                // The key comes from the stored record rather than the body, so the row updated is
                // the one found for the route id.
                value.CabangID = q.CabangID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var status = cabangManager.Update(value);

                if (status < 1)
                    throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<Manager.Models.CabangDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<Manager.Models.CabangDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<Manager.Models.CabangDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // This is the same member-scoped existence check as Put, returning 404 when nothing is
            // found.
            var q = cabangManager.GetById(id, currentUser.MemberID);
            if (q == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";

                return new IDEActionResult<ApiResponse<Manager.Models.CabangDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

                // Deletes by route id only after the existence check has passed, and a count below
                // 1 is raised as an ApiException.
                var status = cabangManager.Delete(id);

                if (status < 1)
                    throw new ApiException("No cabang row affected");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<Manager.Models.CabangDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
