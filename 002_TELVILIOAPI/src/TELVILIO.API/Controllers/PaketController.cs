/*
 * Serves list, read, create, update and delete endpoints for Paket records, plus a single-record
 * lookup for PaketPelajaran. Listing is gated by CustomAuthorize.OnlyAdminAndCabang and is shared
 * between GET and POST routes through GetPaket. Writes put the caller's IDs onto the DTO and
 * commit a TransactionScope only when the manager result is positive. Update and delete then clear
 * cached entries for the PaketID through RedisService or CacheService, chosen by app settings.
 * Unlike KelasSesiController, manager calls here run directly on the request thread.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Configuration;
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
    public class PaketController : ApiController
    {
        private readonly PaketManager paketManager;
        private readonly CacheService cacheService;
        private readonly PaketPelajaranManager paketPelajaranManager;
        /// <summary>
        /// Both cache services are created per controller instance. Which one is used is decided
        /// per call in DeleleteCacheUjianByPaketID.
        /// </summary>
        private readonly RedisService redisService;

        public PaketController()
        {
            paketManager = new PaketManager();
            cacheService = new CacheService();
            paketPelajaranManager = new PaketPelajaranManager();
            redisService = new RedisService();
        }


        private async Task<IHttpActionResult> GetPaket(ApiRequestList value)
        {
            // Callers failing OnlyAdminAndCabang get the plain string Unauthorized as the body,
            // still with HTTP 200. Clients tell it apart by the body shape, not the status.
            var checkUser = CustomAuthorize.OnlyAdminAndCabang(ActionContext);
            if (!checkUser)
            {
                return new IDEActionResult<string>(Request, "Unauthorized", HttpStatusCode.OK);
            }

            var resp = new ApiResponse<ApiResponseList<PaketDTO>>();

            // Seed predicate that client filters are joined onto with And. Unlike the KelasSesi
            // listing there is no branch limit here, and Keyword is passed to the manager
            // separately.
            Expression<Func<PaketDTO, bool>> where = c => c.PaketID > 0;
            var filters = value.Filters.ToExpression<PaketDTO>();
            if (filters != null) where = where.And(filters);

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // No initial value is needed because the manager is called directly, so the compiler
            // sees the out assignments.
            int totalRecords;
            int totalRecordsFiltered;

            // The order string is SortCol and SortDir joined by a space, e.g. "PaketID asc".
            // Results, both counts and the request's paging values are echoed into
            // ApiResponseList.
            var q = paketManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<PaketDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var result = await GetPaket(value);
            return result;
        }


        [HttpPost]
        [Route("api/paket/get")]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            var result = await GetPaket(value);
            return result;
        }

        // GET api/paket/5
        [Route("~/api/paket/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketDTO>))]
        public async Task<IHttpActionResult> GetById(int id)
        {
            var resp = new ApiResponse<PaketDTO>();

            // Only 0 is rejected. The lookup gets the caller's MemberID, and a null result is
            // returned as Data with status 200 rather than 404.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var q = paketManager.GetById(id, currentUser.MemberID);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<PaketDTO>>(Request, resp, HttpStatusCode.OK);
        }

        // GET api/paketpelajaran/5
        [Route("~/api/paketpelajaran/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketPelajaranDTO>))]
        public async Task<IHttpActionResult> GetpaketpelajaranById(long id)
        {
            var resp = new ApiResponse<PaketPelajaranDTO>();

            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var q = paketPelajaranManager.GetById(id, currentUser.MemberID);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<PaketPelajaranDTO>>(Request, resp, HttpStatusCode.OK);
        }

        // POST api/paket
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PaketDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] PaketDTO value)
        {
            var resp = new ApiResponse<PaketDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                // The value Create returns is checked to be at least 1 and then used as the id for
                // GetById. The response Data therefore holds the record as read back inside the
                // same transaction.
                var result = paketManager.Create(value);
                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }

                resp.Data = paketManager.GetById(result, currentUser.MemberID);
                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";


            return new IDEActionResult<ApiResponse<PaketDTO>>(Request, resp, HttpStatusCode.OK);
        }

        // PUT api/paket/5
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketDTO>))]
        public async Task<IHttpActionResult> Put(int id, [FromBody] PaketDTO value)
        {
            var resp = new ApiResponse<PaketDTO>();
            
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var current = paketManager.GetById(id, currentUser.MemberID);

            if (current == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<PaketDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {

                // The route id overwrites the body's PaketID, so the URL decides which record is
                // updated whatever the body says.
                value.PaketID = id;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                var result = paketManager.Update(value);
                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            // Runs only after the scope is disposed with Complete called. If Update threw, the
            // exception leaves before this line and the cache is not touched.
            DeleleteCacheUjianByPaketID(id, currentUser.MemberID);

            // Read again after the commit so Data reflects the stored state.
            var resultUjian = paketManager.GetById(id, currentUser.MemberID);
            resp.Data = resultUjian;
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PaketDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<PaketDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            var resp = new ApiResponse<PaketDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var current = paketManager.GetById(id, currentUser.MemberID);

            if (current == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<PaketDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Save's return, not Delete's, is the count checked. A count below 1 throws, and
                // the scope rolls back.
                paketManager.Delete(id);
                var result = paketManager.Save();
                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }

            DeleleteCacheUjianByPaketID(id, currentUser.MemberID);
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PaketDTO>>(Request, resp, HttpStatusCode.OK);
        }

        private void DeleleteCacheUjianByPaketID(int paketID, int memberID)
        {
            // Convert.ToBoolean returns false for a missing setting and throws FormatException for
            // text other than true or false, ignoring case.
            var usingCacheForUjian = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);
            var usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);

            // Redis takes precedence: when UsingRedis is true, UsingCacheForUjian is ignored. When
            // both are false, nothing is cleared.
            if (usingRedis)
            {
                redisService.DeleleteCacheUjianByPaketID(paketID, memberID);
            }
            else
            {
                if (usingCacheForUjian)
                {
                    cacheService.DeleleteCacheUjianByPaketID(paketID, memberID);
                }
                
            }

        }
    }
}
