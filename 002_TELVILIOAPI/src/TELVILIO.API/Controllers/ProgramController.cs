/*
 * Exposes program records over HTTP: a paged list through GET or POST, lookup by id, and create,
 * update and delete. Each action finds the caller with CustomAuthorize.GetCurrentUser and passes
 * its MemberID to ProgramManager, which limits reads and existence checks to that member. Writes
 * stamp the caller's user and member ids on the DTO and run inside a TransactionScope that flows
 * across awaits. They commit only when the manager reports at least one affected row.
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
using TELVILIO.Manager.Models;

namespace TELVILIO.API.Controllers
{
	/// <summary>
	/// Applies to every action, so each one runs only for requests that pass the Authorize filter.
	/// </summary>
	[Authorize]
    public class ProgramController : ApiController
    {
		/// <summary>
		/// One manager per controller instance, used by every action in the class.
		/// </summary>
		private readonly ProgramManager programManager;
        public ProgramController()
        {
            programManager = new ProgramManager();
        }

        /// <summary>
        /// Client Filters are not read here; only the base predicate, keyword, sort and paging
        /// reach the manager. Both list routes share this method.
        /// </summary>
        private async Task<IHttpActionResult> GetProgram(ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<ProgramDTO>>();

            // Base predicate keeps only rows with a positive ProgramID.
            Expression<Func<ProgramDTO, bool>> where = c => c.ProgramID > 0;

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Captured by the lambda below, so the manager's out counts are readable after the
            // await.
            var totalRecords = 0;
            var totalRecordsFiltered = 0;

            var q = await System.Threading.Tasks.Task.Run(() =>
            {
                // The sort string comes before skip, page size and keyword in this call: SortCol
                // "Name" and SortDir "asc" give "Name asc".
                return programManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<ProgramDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<ProgramDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<ProgramDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            return await GetProgram(value);
        }

        /// <summary>
        /// This route has no leading ~, so unlike the other routes here it is combined with any
        /// route prefix on the controller.
        /// </summary>
        [Route("api/program/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ProgramDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            return await GetProgram(value);
        }

        [Route("~/api/program/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ProgramDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<ProgramDTO>();

            // Only zero is rejected; negative ids still go to the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var q = await System.Threading.Tasks.Task.Run(() =>
            {
                return programManager.GetById(id, currentUser.MemberID);
            });

            // Status 200 is returned whatever GetById produced; there is no not-found branch in
            // this action.
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<ProgramDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<ProgramDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Post([FromBody] ProgramDTO value)
        {
            var resp = new ApiResponse<ProgramDTO>();

            // A missing body is rejected before any transaction is opened.
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // Async flow is enabled so the ambient transaction carries across the await into the
            // Task.Run thread where Create runs.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

                // Audit and member fields are taken from the caller and overwrite client-supplied
                // values.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                value.MemberID = currentUser.MemberID;

                var q = await System.Threading.Tasks.Task.Run(() =>
                {
                    return programManager.Create(value);
                });

                // Fewer than one affected row throws, and the scope is disposed without Complete,
                // so nothing is committed.
                if (q < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<ProgramDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<ProgramDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Put(long id, [FromBody] ProgramDTO value)
        {
            var resp = new ApiResponse<ProgramDTO>();

            // The route id and the body's ProgramID must match, otherwise the request is rejected
            // before any lookup.
            if (value == null || value.ProgramID != id)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The lookup runs outside the transaction and is limited to the caller's member; no
            // match returns 404 without touching the data.
            var data = programManager.GetById(id, currentUser.MemberID);

            if (data == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";

                return new IDEActionResult<ApiResponse<ProgramDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Only UpdatedBy and MemberID are stamped; CreatedBy stays as the client sent it.
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var q = await System.Threading.Tasks.Task.Run(() =>
                {
                    return programManager.Update(value);
                });

                if (q < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<ProgramDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<ProgramDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<ProgramDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // There is no id guard here; the member-scoped lookup alone decides between 404 and
            // deletion.
            var data = programManager.GetById(id, currentUser.MemberID);

            if (data == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";

                return new IDEActionResult<ApiResponse<ProgramDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Delete is called first, and Save's returned count decides whether the scope is
                // completed.
                programManager.Delete(id);
                var q = await System.Threading.Tasks.Task.Run(() =>
                {
                    return programManager.Save();
                });
                if (q < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<ProgramDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
