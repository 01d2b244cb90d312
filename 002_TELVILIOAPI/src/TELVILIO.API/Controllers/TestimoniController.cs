/*
 * Provides list, fetch, create, update and delete over Testimoni records for the signed-in member.
 * Unlike the article listing, paging here is assembled in the controller. The manager fills the
 * record list and two totals through out parameters, and the controller wraps them in
 * ApiResponseList. Each write runs inside an ambient TransactionScope that is completed only after
 * the manager reports at least one affected row. Each write also calls
 * RedisService.DeleteTestimoni for the caller's MemberID, so a cached Testimoni entry for that
 * member is dropped only after a write has succeeded.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class TestimoniController : ApiController
    {
        private readonly TestimoniManager TestimoniManager;
        /// <summary>
        /// Used only to evict the member's Testimoni cache after successful writes.
        /// </summary>
        private readonly RedisService redisService;
        public TestimoniController()
        {
            TestimoniManager = new TestimoniManager();
            redisService = new RedisService();
        }

        /// <summary>
        /// Shared by the GET and POST listing endpoints. The request may be null, for example a GET
        /// with no query parameters, so every field is read through null-conditional access.
        /// </summary>
        private async Task<IHttpActionResult> GetTestimoni(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<TestimoniDTO>> resp = new ApiResponse<ApiResponseList<TestimoniDTO>>();

            Expression<Func<TestimoniDTO, bool>> where;
            where = c => c.TestimoniID > 0;

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            // The sort string joins column and direction, for example SortCol "Nama" and SortDir
            // "desc" give "Nama desc". With a null request it becomes a single space, and Skip and
            // PageSize fall back to 0. The totals are written back through the captured out locals
            // before the await completes.
            var data = await Task.Run(() => TestimoniManager.GetByKeyword(where, $"{value?.SortCol} {value?.SortDir}", value?.Skip ?? 0, value?.PageSize ?? 0, value?.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered));

            resp.StatusCode = 200;
            resp.Message = "Success";
            // PageIndex and PageSize are echoed from the request rather than derived from Skip.
            resp.Data = new ApiResponseList<TestimoniDTO>()
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TestimoniDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<TestimoniDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            return await GetTestimoni(value);
        }

        [Route("api/Testimoni/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<TestimoniDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            return await GetTestimoni(value);
        }

        [Route("~/api/Testimoni/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TestimoniDTO>))]
        public async Task<IHttpActionResult> GetById(int id)
        {
            ApiResponse<TestimoniDTO> resp = new ApiResponse<TestimoniDTO>();
            // Only 0 is rejected; negative ids go on to the lookup.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // There is no null check, so a missing record answers 200 with null Data.
            var data = await Task.Run(() => TestimoniManager.GetById(id, currentUser.MemberID));

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<TestimoniDTO>>(Request, resp, HttpStatusCode.OK);
        }


        [HttpPost]
        [ResponseType(typeof(ApiResponse<TestimoniDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] TestimoniDTO value)
        {
            ApiResponse<TestimoniDTO> resp = new ApiResponse<TestimoniDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // The audit and owner fields are overwritten from the authenticated user, whatever
                // the client sent.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var i = await Task.Run(() => TestimoniManager.Create(value));

                // A row count below 1 throws before the cache eviction and Complete, so the cache
                // is left untouched and the scope is disposed uncompleted.
                if (i < 1)
                {
                    throw new ApiException("No row affected");
                }

                // The eviction runs after the write succeeds but before Complete. The next read
                // for this member therefore cannot be served from a cached list that predates the
                // change.
                redisService.DeleteTestimoni(currentUser.MemberID);
                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<TestimoniDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<TestimoniDTO>))]
        public async Task<IHttpActionResult> Put(int id, [FromBody] TestimoniDTO value)
        {
            ApiResponse<TestimoniDTO> resp = new ApiResponse<TestimoniDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // This is a synchronous lookup filtered by MemberID, so another member's record yields
            // 404.
            TestimoniDTO item = TestimoniManager.GetById(id, currentUser.MemberID);
            if (item == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<TestimoniDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The key is taken from the stored record, not from the body.
                value.TestimoniID = item.TestimoniID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var x = await Task.Run(() => TestimoniManager.Update(value));
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }

                redisService.DeleteTestimoni(currentUser.MemberID);
                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<TestimoniDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<TestimoniDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            ApiResponse<TestimoniDTO> resp = new ApiResponse<TestimoniDTO>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            TestimoniDTO item = TestimoniManager.GetById(id, currentUser.MemberID);

            if (item == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<TestimoniDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Delete on its own reports nothing. Save runs afterwards and returns the
                // affected-row count that is checked below, so this order is required.
                TestimoniManager.Delete(id);
                var i = await Task.Run(() => TestimoniManager.Save());

                // Zero affected rows throws before the eviction, so a failed delete leaves the
                // cache and the transaction unfinished.
                if (i < 1)
                {
                    throw new ApiException("No row affected");
                }

                redisService.DeleteTestimoni(currentUser.MemberID);
                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<TestimoniDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
