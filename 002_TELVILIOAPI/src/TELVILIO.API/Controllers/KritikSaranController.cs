/*
 * Exposes authenticated CRUD endpoints for KritikSaranDTO records, each delegating to one
 * KritikSaranManager and wrapping the outcome in an ApiResponse returned through IDEActionResult.
 * Every action resolves the current user from the action context and passes that user's MemberID
 * to the manager; on writes, the user's UserID and MemberID overwrite whatever the client sent.
 * Reads call the manager directly. Writes run inside a TransactionScope that is completed only
 * when the manager reports at least one affected row. Put and Delete first look the record up for
 * the member and answer 404 as a normal response, not an exception.
 */
using TELVILIO.API.Custom;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using TELVILIO.Common.Models;
using TELVILIO.Common.Http;
using System;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;
using System.Linq;
using TELVILIO.Common.Exceptions;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class KritikSaranController : ApiController
    {
        /// <summary>
        /// Web API builds a new controller for each request, so this manager instance serves a
        /// single request only.
        /// </summary>
        private readonly KritikSaranManager kritikSaranManager;
        public KritikSaranController()
        {
            kritikSaranManager = new KritikSaranManager();
        }
        [HttpGet]
        [ResponseType(typeof(ApiResponse<KritikSaranDTO>))]
        public async Task<IHttpActionResult> Get([FromUri]ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<KritikSaranDTO>>();
            // Matches every record with a positive ID, so the request adds no filter of its own;
            // the caller's MemberID goes to the manager as a separate argument.
            Expression<Func<KritikSaranDTO, bool>> where = c => c.KritikSaranID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            // The sort string joins column and direction, e.g. "Tanggal" and "desc" give "Tanggal
            // desc". A missing request gives " ", with skip and page size 0. The totals come back
            // through out locals and are read only after the await, when they have been set.
            var datas = await Task.Run(() => kritikSaranManager.GetByKeyword(where, value?.SortCol + " " + value?.SortDir, value?.Skip ?? 0, value?.PageSize ?? 0, currentUser.MemberID, out totalRecords, out totalRecordsFiltered));
            resp.StatusCode = 200;
            resp.Message = "Success";
            // PageIndex is echoed from the request rather than derived from Skip, and it falls
            // back to 0 when no query was sent.
            resp.Data = new ApiResponseList<KritikSaranDTO>
            {
                Records = datas,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered,
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<KritikSaranDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        [HttpGet]
        [Route("~/api/kritikSaran/{id}")]
        [ResponseType(typeof(ApiResponse<KritikSaranDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<KritikSaranDTO>();
            // Only 0 is rejected here, before any lookup; negative ids reach the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var datas = await Task.Run(() => kritikSaranManager.GetById(id, currentUser.MemberID));
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = datas;
            return new IDEActionResult<ApiResponse<KritikSaranDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<KritikSaranDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] KritikSaranDTO value)
        {
            var resp = new ApiResponse<KritikSaranDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across the
            // await and into Task.Run. Without it, disposing the scope after resuming on another
            // thread throws.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // Audit and ownership fields always come from the authenticated user, so
                // client-sent values are discarded.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID; ;
                var x = await Task.Run(() => kritikSaranManager.Create(value));
                // Throwing here leaves Complete uncalled, so disposing the scope rolls the insert
                // back.
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<KritikSaranDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<KritikSaranDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] KritikSaranDTO value)
        {
            var resp = new ApiResponse<KritikSaranDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // The route id and the body id must agree; for example, PUT with id 5 and
            // KritikSaranID 7 is rejected before any database access.
            if (value.KritikSaranID != id)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The existence check uses the member-scoped lookup, so a record outside the caller's
            // MemberID gets the 404 response.
            var data = kritikSaranManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<KritikSaranDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Only UpdatedBy and MemberID are stamped on update; CreatedBy is left as it
                // arrived in the body.
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                var x = await Task.Run(() => kritikSaranManager.Update(value));
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<KritikSaranDTO>>(Request, resp, HttpStatusCode.OK);
        }
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<KritikSaranDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<KritikSaranDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = kritikSaranManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<KritikSaranDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {

                // The affected-row count checked below comes from Save, not from Delete, and a
                // count below 1 aborts the transaction.
                kritikSaranManager.Delete(id);
                var x = await Task.Run(() => kritikSaranManager.Save());
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<KritikSaranDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
