/*
 * Serves list, read, create, update and delete endpoints for KelasSesi records to authenticated
 * users. Both list routes go through GetKelasSesi, which joins client filters into one predicate,
 * limits it by CabangID for role code C, and pages through KelasSesiManager. Writes put the
 * caller's IDs onto the DTO and run inside a TransactionScope that commits only when the manager
 * reports at least one affected row. Synchronous manager calls are moved onto Task.Run.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class KelasSesiController : ApiController
    {
        /// <summary>
        /// Created in the constructor. ASP.NET Web API builds a controller per request, so this
        /// manager is not shared between requests.
        /// </summary>
        private readonly KelasSesiManager kelasSesiManager;
        private readonly CabangManager cabangManager;
        public KelasSesiController()
        {
            kelasSesiManager = new KelasSesiManager();
            cabangManager = new CabangManager();
        }

        /// <summary>
        /// The GET and POST list routes both delegate to GetKelasSesi, so filters, paging and the
        /// branch limit behave the same. The POST form lets the ApiRequestList travel in the body
        /// rather than the query string.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var result = await GetKelasSesi(value);
            return result;
        }


        [HttpPost]
        [Route("api/kelasSesi/get")]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            var result = await GetKelasSesi(value);
            return result;
        }

        private async Task<IHttpActionResult> GetKelasSesi(ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<KelasSesiDTO>>();

            // Always-true seed for IDs above zero, so client filters and the branch limit can be
            // joined to it with And. When ToExpression yields null, only this seed applies.
            Expression<Func<KelasSesiDTO, bool>> where = c => c.KelasSesiID > 0;
            var filters = value.Filters.ToExpression<KelasSesiDTO>();
            if (filters != null) where = where.And(filters);

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // For a user whose RoleCode is C, rows are further limited to those whose CabangID
            // equals the user's CabangID. Other roles see what the filters alone allow.
            if (currentUser.RoleCode == "C")
            {
                where = where.And(x => x.CabangID == currentUser.CabangID);//ditambah koordinator cabang
            }
            // Initialized because they are assigned through out parameters inside the Task.Run
            // lambda, and the compiler cannot prove that lambda runs before they are read below.
            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            var q = await Task.Run(() =>
            {
                // The order string joins column and direction with a space, e.g. SortCol
                // KelasSesiID and SortDir desc give "KelasSesiID desc". Skip and PageSize select
                // the page, and both counts come back through the out parameters.
                return kelasSesiManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<KelasSesiDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<KelasSesiDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        // GET api/kelasSesi/5
        [Route("~/api/kelasSesi/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<KelasSesiDTO>();

            // Only an id of exactly 0 is rejected. Any other value goes to the manager together
            // with the caller's MemberID.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var q = await Task.Run(() =>
            {
                return kelasSesiManager.GetById(id, currentUser.MemberID, false);
            });
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<KelasSesiDTO>>(Request, resp, HttpStatusCode.OK);

        }


        // POST api/kelasSesi
        [HttpPost]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] KelasSesiDTO value)
        {
            var resp = new ApiResponse<KelasSesiDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }


            // Async flow is enabled so the ambient transaction follows the await into Task.Run and
            // back. Without it the manager call would not see the transaction, and disposing the
            // scope after the await could throw.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {

                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // Audit fields and MemberID come from the authenticated user and replace whatever
                // the client sent.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                var result = await Task.Run(() =>
                {
                    return kelasSesiManager.Create(value);
                });

                // Throwing before Complete leaves the scope uncommitted, so disposal rolls the
                // transaction back.
                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";


            // The response carries status and message only; Data stays null.
            return new IDEActionResult<ApiResponse<KelasSesiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        // PUT api/kelasSesi/5
        [HttpPut]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> Put(Int64 id, [FromBody] KelasSesiDTO value)
        {
            var resp = new ApiResponse<KelasSesiDTO>();

            // The route id must match the body's KelasSesiID. For example, PUT api/kelasSesi/5
            // with KelasSesiID 6 is a Bad Request.
            if (value == null || value.KelasSesiID != id)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The existence check runs outside the transaction with the caller's MemberID. A null
            // result returns 404 before any write.
            var current = kelasSesiManager.GetById(id, currentUser.MemberID, false);

            if (current == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<KelasSesiDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {

                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                var result = await Task.Run(() =>
                {
                    return kelasSesiManager.Update(value);
                });

                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();

            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<KelasSesiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<KelasSesiDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var current = kelasSesiManager.GetById(id, currentUser.MemberID, false);

            if (current == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<KelasSesiDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Save's return value, not Delete's, is the count checked below. Both run inside
                // the scope, so a zero count rolls back.
                kelasSesiManager.Delete(id);
                var result = await Task.Run(() =>
                {
                    return kelasSesiManager.Save();
                });

                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();

            }
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<KelasSesiDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
