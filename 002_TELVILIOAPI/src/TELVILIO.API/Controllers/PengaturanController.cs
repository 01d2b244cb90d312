/*
 * Serves authenticated endpoints for PengaturanDTO records plus a per-member application
 * configuration, all delegating to one PengaturanManager and returning ApiResponse wrapped in
 * IDEActionResult. Each action resolves the current user from the action context; reads pass the
 * user's MemberID, and writes overwrite the DTO's audit and MemberID fields with that user's
 * values. Create, update and delete run inside an async-flowing TransactionScope that completes
 * only when the manager reports at least one affected row. A successful update additionally
 * removes the member's entry through RedisService, which happens only after the transaction block
 * has exited without throwing.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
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
    public class PengaturanController : ApiController
    {
        /// <summary>
        /// A new controller, and so a new manager, is created for every request.
        /// </summary>
        private readonly PengaturanManager pengaturanManager;
        public PengaturanController()
        {
            pengaturanManager = new PengaturanManager();
        }
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PengaturanDTO>))]
        public async Task<IHttpActionResult> Get([FromUri]ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<PengaturanDTO>>();
            // Accepts every record with a positive ID; the only other scoping value handed to the
            // manager is the caller's MemberID.
            Expression<Func<PengaturanDTO, bool>> where = c => c.PengaturanID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            // Sort text is column plus space plus direction, e.g. "Nama asc"; with no query it
            // becomes " ", and skip and page size become 0. The out totals are filled by the time
            // the await returns.
            var datas = await Task.Run(() => pengaturanManager.GetByKeyword(where, value?.SortCol + " " + value?.SortDir, value?.Skip ?? 0, value?.PageSize ?? 0, currentUser.MemberID, out totalRecords, out totalRecordsFiltered));
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<PengaturanDTO>
            {
                Records = datas,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered,
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<PengaturanDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        [HttpGet]
        [Route("~/api/pengaturan/{id}")]
        [ResponseType(typeof(ApiResponse<PengaturanDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<PengaturanDTO>();
            // An id of 0 is rejected with ApiException before the user is resolved.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var datas = await Task.Run(() => pengaturanManager.GetById(currentUser.MemberID));
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = datas;
            return new IDEActionResult<ApiResponse<PengaturanDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("~/api/pengaturan/appconfig")]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> GetAppConfig()
        {
            // The payload is typed as object, so the configuration returned by the manager is
            // serialized as is.
            var resp = new ApiResponse<object>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Needs no id: the configuration is looked up only by the caller's MemberID.
            var datas = await Task.Run(() => pengaturanManager.GetAppConfig(currentUser.MemberID));
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = datas;
            return new IDEActionResult<ApiResponse<object>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<PengaturanDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] PengaturanDTO value)
        {
            var resp = new ApiResponse<PengaturanDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // Async flow keeps the ambient transaction attached across the await and inside
            // Task.Run, so the manager call enlists in it.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // Creator, updater and owner are taken from the authenticated user, replacing any
                // values in the body.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                value.MemberID = currentUser.MemberID; ;
                var x = await Task.Run(() => pengaturanManager.Create(value));
                // Throwing before Complete makes the scope's disposal roll the insert back.
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PengaturanDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<PengaturanDTO>))]
        public async Task<IHttpActionResult> Put(int id, [FromBody] PengaturanDTO value)
        {
            var resp = new ApiResponse<PengaturanDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // The id in the URL must equal PengaturanID in the body, e.g. id 3 with PengaturanID 4
            // throws Bad Request.
            if (value.PengaturanID != id)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // A record not found for this member returns a 404 response directly, without opening
            // a transaction.
            var data = pengaturanManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<PengaturanDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                var x = await Task.Run(() => pengaturanManager.Update(value));
                // A count below 1 throws, skipping both Complete and the cache removal that
                // follows the block.
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            // Reached only after a committed update, so DeleteInfo is keyed by the same MemberID
            // that was stamped on the record.
            var redisService = new RedisService();
            redisService.DeleteInfo(currentUser.MemberID);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PengaturanDTO>>(Request, resp, HttpStatusCode.OK);
        }
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<PengaturanDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            var resp = new ApiResponse<PengaturanDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = pengaturanManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<PengaturanDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
            
                // Delete is followed by Save, and the row count tested below is the value Save
                // returns.
                pengaturanManager.Delete(id);
                var x = await Task.Run(() => pengaturanManager.Save());
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PengaturanDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
