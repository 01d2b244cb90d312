/*
 * Serves an authorized REST resource for Pelajaran records: a paged, filterable list reachable by
 * GET query string or POST body, a lookup by id, and create, update and delete. Every action
 * passes the caller's MemberID, obtained from CustomAuthorize.GetCurrentUser, to a
 * PelajaranManager, running the call through Task.Run and wrapping the outcome in an ApiResponse
 * sent through IDEActionResult. The list combines a base predicate with request filters before the
 * manager pages it. Writes run in a TransactionScope completed only when at least one row is
 * affected. Update and delete first confirm the record exists for that member and return 404
 * otherwise.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using System.Transactions;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using TELVILIO.Common.Models;
using TELVILIO.Common;
using TELVILIO.Common.Http;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Exceptions;
using TELVILIO.API.Custom;
using System.Linq.Expressions;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class PelajaranController : ApiController
    {
        /// <summary>
        /// Web API creates a controller per request, so each request gets a fresh manager from the
        /// constructor.
        /// </summary>
        private readonly PelajaranManager pelajaranManager;
        public PelajaranController()
        {
            pelajaranManager = new PelajaranManager();
        }

        /// <summary>
        /// Shared by both list endpoints so query-string and body requests go through the same
        /// filtering, sorting and paging.
        /// </summary>
        private async Task<IHttpActionResult> GetPelajaran(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<PelajaranDTO>> resp = new ApiResponse<ApiResponseList<PelajaranDTO>>();

            // Starting predicate; request filters are added to it below, and the result goes to
            // the manager as a single expression.
            Expression<Func<PelajaranDTO, bool>> where = c => c.PelajaranID > 0;

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            // The caller is read before this check, so a null request still needs an authenticated
            // user before it is rejected.
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // ToExpression turns the request's Filters into a predicate over PelajaranDTO. A null
            // result means there is nothing to add.
            Expression<Func<PelajaranDTO, bool>> expFilters = value.Filters.ToExpression<PelajaranDTO>();
            // When filters exist they are merged into the base predicate with And. For example,
            // the base c => c.PelajaranID > 0 plus a filter F becomes one predicate carrying both,
            // so the manager counts and pages against the combined condition.
            if (expFilters != null)
            {
                where = where.And(expFilters);
            }

            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            var rows = await Task.Run(() =>
            {
                // Sort is passed as column and direction joined by a space: "Name" and "asc" give
                // "Name asc". Keyword and MemberID narrow the rows inside the manager. Both totals
                // come back through out parameters and are read after the await.
                return pelajaranManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            // Echoes the requested PageIndex and PageSize beside the two totals, so the client can
            // compute how many pages exist.
            resp.Data = new ApiResponseList<PelajaranDTO>
            {
                Records = rows,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PelajaranDTO>>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Get List Pelajaran
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PelajaranDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            // Binds the list request from the query string.
            return await GetPelajaran(value);
        }


        /// <summary>
        /// Get List Pelajaran
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("~/api/pelajaran/get")]
        [ResponseType(typeof(ApiResponse<PelajaranDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            // Same list as Get, bound from the request body; the leading ~ in the route makes the
            // path absolute.
            return await GetPelajaran(value);
        }

        /// <summary>
        /// Get Pelajaran by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Pelajaran</returns>
        [HttpGet]
        [Route("~/api/pelajaran/{id}")]
        [ResponseType(typeof(ApiResponse<PelajaranDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<PelajaranDTO> resp = new ApiResponse<PelajaranDTO>();

            // Only zero is refused; other ids reach the manager. Whatever it returns, null
            // included, is sent as Data with status 200.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var data = await Task.Run(() =>
            {
                return pelajaranManager.GetById(id, currentUser.MemberID);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;

            return new IDEActionResult<ApiResponse<PelajaranDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Create New Pelajaran
        /// </summary>
        /// <param name="value"></param>
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PelajaranDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] PelajaranDTO value)
        {
            ApiResponse<PelajaranDTO> resp = new ApiResponse<PelajaranDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // The enabled async flow option lets the ambient transaction survive the await below
            // and be completed and disposed afterwards.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

                // CreatedBy, UpdatedBy and MemberID always come from the caller, replacing body
                // values, so the new row belongs to the caller's member.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var affectedRow = await Task.Run(() =>
                {
                    return pelajaranManager.Create(value);
                });
                // A result below one is treated as failure. Throwing here skips Complete, so
                // disposing the scope rolls back enlisted work.
                if (affectedRow < 1)
                {
                    throw new ApiException("No row affected");
                }

                // Complete is reached only after a successful write; the commit happens when the
                // using block disposes the scope.
                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PelajaranDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Update Pelajaran by Id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PelajaranDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] PelajaranDTO value)
        {
            ApiResponse<PelajaranDTO> resp = new ApiResponse<PelajaranDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            //vefiry exist data
            var existData = pelajaranManager.GetById(id, currentUser.MemberID);
            // The lookup uses both id and MemberID, so an id owned by another member is reported
            // as not found rather than updated.
            if (existData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<PelajaranDTO>>(this.Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The key is copied from the stored record, so the body's PelajaranID cannot
                // redirect the update. MemberID is reset to the caller's, and CreatedBy is left as
                // the body sent it.
                value.PelajaranID = existData.PelajaranID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var affectedRow = await Task.Run(() =>
                {
                    return pelajaranManager.Update(value);
                });
                if (affectedRow < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PelajaranDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Delete Pelajaran by Id
        /// </summary>
        /// <param name="id"></param>
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<PelajaranDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<PelajaranDTO> resp = new ApiResponse<PelajaranDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            //vefiry exist data
            var existData = pelajaranManager.GetById(id, currentUser.MemberID);
            if (existData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<PelajaranDTO>>(this.Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Delete's result is not used; the count checked below is what Save returns, so
                // the order Delete then Save is required.
                pelajaranManager.Delete(id);
                var affectedRow = await Task.Run(() =>
                {
                    return pelajaranManager.Save();
                });

                // Zero rows from Save is reported as an error and leaves the scope uncompleted.
                if (affectedRow < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PelajaranDTO>>(this.Request, resp, HttpStatusCode.OK);
        }
    }
}
