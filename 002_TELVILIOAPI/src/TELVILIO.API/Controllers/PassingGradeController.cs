/*
 * Exposes passing-grade records over HTTP: a paged list (from GET query or POST body), lookup by
 * id, a paged detail list, and create, update and delete. Every action finds the caller through
 * CustomAuthorize.GetCurrentUser and passes its MemberID to the manager, so reads and existence
 * checks are limited to that member. Writes copy the caller's user and member ids onto the
 * incoming DTO and run the manager call inside a TransactionScope. Complete is called only when
 * the manager reports at least one affected row; otherwise an ApiException leaves the transaction
 * uncommitted.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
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
    public class PassingGradeController : ApiController
    {
		/// <summary>
		/// One manager per controller instance, shared by all actions; every data access in this
		/// class goes through it.
		/// </summary>
		private readonly PassingGradeManager passingGradeManager;
        public PassingGradeController()
        {
            passingGradeManager = new PassingGradeManager();
        }

        /// <summary>
        /// Shared by Get and GetByMethodPost so both routes use the same filter, sort and paging
        /// logic. The caller's filters are ANDed onto a base predicate and the manager runs on a
        /// pool thread. Its two out counts are read after the await to fill the paging envelope.
        /// </summary>
        private async System.Threading.Tasks.Task<IHttpActionResult> GetPassing(ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<PassingDTO>>();
            // Base predicate keeps only rows with a positive id, and it gives And a non-null
            // expression to build on when the client sends filters.
            Expression<Func<PassingDTO, bool>> where = c => c.PassingID > 0;

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Null here means no usable filters, and then only the base predicate applies.
            var filters = value.Filters.ToExpression<PassingDTO>();
            if (filters != null)
            {
                where = where.And(filters);
            }

            // The lambda captures these locals, so the out values the manager writes inside
            // Task.Run are visible here once the await completes.
            var totalRecords = 0;
            var totalRecordsFiltered = 0;

            var q = await System.Threading.Tasks.Task.Run(() =>
            {
                // Sort is passed as one string: SortCol "Name" and SortDir "asc" become "Name
                // asc". Skip and PageSize select the page, and MemberID limits results to the
                // caller's member.
                return passingGradeManager.GetByKeyword(where, value.Keyword, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<PassingDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PassingDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Plain GET, with the paging parameters bound from the query string.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PassingDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            return await GetPassing(value);
        }

        /// <summary>
        /// POST form of the list for clients that send the request, filters included, as a body;
        /// the leading ~ makes the route absolute.
        /// </summary>
        [Route("~/api/passinggrade/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PassingDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            return await GetPassing(value);
        }

        [Route("~/api/passinggrade/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PassingDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<PassingDTO>();

            // Only zero is rejected; any other id, including a negative one, goes to the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var q = await System.Threading.Tasks.Task.Run(() =>
            {
                return passingGradeManager.GetById(id, currentUser.MemberID);
            });

            // Whatever GetById returned is sent with status 200; unlike Put and Delete there is no
            // 404 branch here.
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<PassingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns a paged list of detail rows despite the single-record name. Filters are typed
        /// against PassingDetailDTO, and the same positive-PassingID base predicate applies.
        /// </summary>
        [Route("~/api/passinggrade/detail")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PassingDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> GeDetailtById([FromBody] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<PassingDetailDTO>>();

            Expression<Func<PassingDetailDTO, bool>> where = c => c.PassingID > 0;

            var filters = value.Filters.ToExpression<PassingDetailDTO>();
            if (filters != null)
            {
                where = where.And(filters);
            }

			var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var totalRecords = 0;
            var totalRecordsFiltered = 0;

            var q = await System.Threading.Tasks.Task.Run(() =>
            {
                // Same argument order as GetByKeyword: keyword, then sort string, skip, page size
                // and member.
                return passingGradeManager.GetDetailByKeyword(where, value.Keyword, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<PassingDetailDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PassingDetailDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<PassingDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Post([FromBody] PassingDTO value)
        {
            var resp = new ApiResponse<PassingDTO>();

            // A missing body is rejected before any transaction is opened.
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // Async flow is enabled so the ambient transaction follows the await and reaches the
            // manager call on the Task.Run thread.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
				var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

				// Audit and ownership fields come from the caller and overwrite anything the
				// client sent, so the new record is tied to the caller's member.
				value.CreatedBy = currentUser.UserID;
				value.UpdatedBy = currentUser.UserID;
				value.MemberID = currentUser.MemberID;
                
                var q = await System.Threading.Tasks.Task.Run(() =>
                {
                    return passingGradeManager.Create(value);
                });

                // The result of Create is treated as an affected-row count. Below one it throws,
                // and disposing the uncompleted scope rolls the transaction back.
                if (q < 1)
                {
                    throw new ApiException("No row affected");
                }

                // Complete has to be the last step inside the using block; the commit happens when
                // the scope is disposed.
                scope.Complete();
            }

            // No Data is set on success; the client gets only status and message.
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PassingDTO>>(Request, resp, HttpStatusCode.OK);
		}

        [HttpPut]
        [ResponseType(typeof(ApiResponse<PassingDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Put(long id, [FromBody] PassingDTO value)
        {
			var resp = new ApiResponse<PassingDTO>();

            // The route id and the body's PassingID must agree, so the URL cannot target a
            // different record than the body describes.
            if (value == null || value.PassingID != id)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

			// The existence check runs before the transaction and is limited to the caller's
			// member, so a record outside it gets 404 rather than an update.
			var data = passingGradeManager.GetById(id, currentUser.MemberID);

            if (data == null)
            {
				resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";

                return new IDEActionResult<ApiResponse<PassingDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

			using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
				// CreatedBy is left as sent; only the updater and member are taken from the
				// caller.
				value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

				var q = await System.Threading.Tasks.Task.Run(() =>
                {
                    return passingGradeManager.Update(value);
                });

                if (q < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PassingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<PassingDTO>))]
        public async System.Threading.Tasks.Task<IHttpActionResult> Delete(long id)
        {
			var resp = new ApiResponse<PassingDTO>();

			var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // There is no id check here; the lookup result alone decides between 404 and deletion.
            var data = passingGradeManager.GetById(id, currentUser.MemberID);

            if (data == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";

                return new IDEActionResult<ApiResponse<PassingDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

			using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Delete is called synchronously, and the count that is checked comes from Save,
                // so the scope commits only when Save reports at least one row.
                passingGradeManager.Delete(id);
                var q = await System.Threading.Tasks.Task.Run(() =>
                {
                    return passingGradeManager.Save();
                });
                if (q < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PassingDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
