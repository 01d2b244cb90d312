/*
 * Serves HTTP endpoints for streaming-schedule records: a paged and filtered listing, lookup by id
 * either directly or through the cache service, and create, update and delete. Each handler reads
 * the signed-in user from the action context and hands its MemberID to the manager, so lookups and
 * writes are tied to that member; the listing also narrows rows by role. Each write runs inside a
 * TransactionScope that completes only when the manager reports at least one affected row;
 * otherwise an ApiException is thrown and disposing the scope rolls the work back. Replies are
 * wrapped in ApiResponse and sent through IDEActionResult.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Linq.Expressions;
using Newtonsoft.Json;
using TELVILIO.API.Handler;
using System.Transactions;
using System.Net;
using TELVILIO.API.Custom;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Common.Extension;
using TELVILIO.Manager.Models;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;

namespace TELVILIO.API.Controllers
{
    /// <summary>
    /// Only authenticated requests reach these actions, which is what lets
    /// CustomAuthorize.GetCurrentUser supply the UserID, MemberID, RoleCode and SiswaID used below.
    /// </summary>
    [Authorize]
    public class JadwalStreamingController : ApiController
    {
        private readonly JadwalStreamingManager JadwalStreamingManager;
        private readonly CacheService cacheService;
        private readonly GenerateService generateService;
        private readonly CabangManager cabangManager;
        private readonly SiswaManager siswaManager;

        /// <summary>
        /// Managers and services are created directly here, so each controller instance gets its
        /// own set rather than receiving them from outside.
        /// </summary>
        public JadwalStreamingController()
        {
            JadwalStreamingManager = new JadwalStreamingManager();
            cacheService = new CacheService();
            generateService = new GenerateService();
            cabangManager = new CabangManager();
            siswaManager = new SiswaManager();
        }

        #region general

        /// <summary>
        /// Builds one predicate step by step and passes it, with sort, paging and keyword, to the
        /// manager, which fills both totals through out parameters. The base condition
        /// JadwalStreamingID &gt; 0 gives the later And calls something to extend.
        /// </summary>
        private async Task<IHttpActionResult> GetJadwalStreaming(ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<JadwalStreamingDTO>>();

            Expression<Func<JadwalStreamingDTO, bool>> where = c => c.JadwalStreamingID > 0;

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Role "C" limits rows to the user's own CabangID and role "S" to the student's
            // KelasSesiID; any other role gets no extra restriction here.
            if (currentUser.RoleCode == "C")
            {
                var cabang = cabangManager.GetByUserId(currentUser.UserID, currentUser.MemberID);
                where = where.And(x => x.CabangID == cabang.CabangID);
            }
            else if (currentUser.RoleCode == "S")
            {
                // A null SiswaID is passed as 0, so the lookup runs with id 0 instead of a null
                // value.
                var siswa = siswaManager.GetById(currentUser.SiswaID ?? 0, currentUser.MemberID);
                where = where.And(x => x.KelasSesiID == siswa.KelasSesiID);
            }

            // Client filters are turned into an expression; a null result means there is nothing
            // to add, and the predicate stays as built so far.
            var filter = value.Filters.ToExpression<JadwalStreamingDTO>();
            if (filter != null)
            {
                where = where.And(filter);
            }

            var totalRecords = 0;
            var totalRecordsFiltered = 0;

            // The sort text is joined with a space, so SortCol "JadwalStreamingID" and SortDir
            // "desc" become "JadwalStreamingID desc". The synchronous call runs on the thread
            // pool, and the two captured locals hold the totals once the await returns.
            var q = await Task.Run(() => JadwalStreamingManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered));

            resp.StatusCode = 200;
            resp.Message = "Success";
            // PageIndex and PageSize are echoed back from the request so the client can line up
            // the page; missing values fall back to 0.
            resp.Data = new ApiResponseList<JadwalStreamingDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<JadwalStreamingDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalStreamingDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            // Same listing as the POST route, with the request bound from the query string instead
            // of the body.
            return await GetJadwalStreaming(value);
        }

        [Route("api/JadwalStreaming/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalStreamingDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            return await GetJadwalStreaming(value);
        }

        [Route("~/api/JadwalStreaming/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalStreamingDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<JadwalStreamingDTO>();

            // An id of 0 is rejected before any lookup.
            if (id == 0) { throw new ApiException("Bad Request"); }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var q = await Task.Run(() => JadwalStreamingManager.GetById(id, currentUser.MemberID));

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<JadwalStreamingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/JadwalStreaming/cache/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalStreamingDTO>))]
        public async Task<IHttpActionResult> GetCacheById(long id)
        {
            var resp = new ApiResponse<JadwalStreamingDTO>();

            if (id == 0) { throw new ApiException("Bad Request"); }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Reads through cacheService instead of the manager, with the same member scoping as
            // GetById.
            var q = await cacheService.GetCacheJadwalStreaming(id, currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<JadwalStreamingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalStreamingDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] JadwalStreamingDTO value)
        {
            var resp = new ApiResponse<JadwalStreamingDTO>();

            if (value == null) { throw new ApiException("Bad Request"); }

            // The Enabled async-flow option keeps the ambient transaction attached across the
            // awaited Task.Run; without it the manager call would not see the scope.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // Audit fields and MemberID come from the signed-in user and override whatever the
                // body carries.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                value.MemberID = currentUser.MemberID;

                var q = await Task.Run(() => JadwalStreamingManager.Create(value));

                // Throwing before Complete leaves the scope uncompleted, so disposal rolls back.
                if (q < 1) { throw new ApiException("No row affected"); }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<JadwalStreamingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<JadwalStreamingDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] JadwalStreamingDTO value)
        {
            var resp = new ApiResponse<JadwalStreamingDTO>();

            if (value == null) { throw new ApiException("Bad Request"); }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The existence check uses the JadwalStreamingID from the body, scoped to the member,
            // and runs before the transaction opens; a miss returns 404 without touching the data.
            var q = JadwalStreamingManager.GetById(value.JadwalStreamingID, currentUser.MemberID);

            if (q == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<JadwalStreamingDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // CreatedBy is left as sent, while UpdatedBy and MemberID are stamped from the
                // current user.
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var u = await Task.Run(() => JadwalStreamingManager.Update(value));

                if (u < 1) { throw new ApiException("No row affected"); }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<JadwalStreamingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<JadwalStreamingDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<JadwalStreamingDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The record must exist for this member, or the call ends with 404 before anything is
            // removed.
            var q = JadwalStreamingManager.GetById(id, currentUser.MemberID);
            if (q == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<JadwalStreamingDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The removal is only counted once Save runs; a Save result below 1 throws and the
                // scope rolls back.
                JadwalStreamingManager.Delete(id);

                var u = await Task.Run(() => JadwalStreamingManager.Save());
                if (u < 1) { throw new ApiException("No row affected"); }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<JadwalStreamingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        #endregion
    }
}
