/*
 * Serves an authorized REST resource for Kelas records: a paged list reachable by GET query string
 * or POST body, a lookup by id, and create, update and delete. Each action gets the caller from
 * CustomAuthorize.GetCurrentUser and passes the caller's MemberID to a KelasManager, so reads and
 * writes are scoped to that member. Manager calls run through Task.Run, and results are wrapped in
 * an ApiResponse sent back through IDEActionResult. Writes run inside a TransactionScope that is
 * completed only after the manager reports at least one affected row. Update and delete look the
 * record up first and answer 404 when nothing comes back.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using System.Transactions;
using System.Linq.Expressions;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using TELVILIO.Common.Models;
using TELVILIO.Common;
using TELVILIO.Common.Http;
using TELVILIO.Common.Exceptions;
using TELVILIO.API.Custom;

namespace TELVILIO.API.Controllers
{
    /// <summary>
    /// The attribute sits on the class, so every action here needs an authenticated caller before
    /// CustomAuthorize.GetCurrentUser is asked for the user and member ids.
    /// </summary>
    [Authorize]
    public class KelasController : ApiController
    {
        /// <summary>
        /// Web API builds a controller per request, so each request works through its own manager
        /// instance created in the constructor.
        /// </summary>
        private readonly KelasManager kelasManager;
        public KelasController()
        {
            kelasManager = new KelasManager();
        }

        /// <summary>
        /// Shared by Get and GetByMethodPost, so both bindings give the same paged result. It
        /// rejects a null request, then asks the manager for one page plus two totals.
        /// </summary>
        private async Task<IHttpActionResult> GetKelas(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<KelasDTO>> resp = new ApiResponse<ApiResponseList<KelasDTO>>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // This is the base predicate handed to the manager. No other filter is added here, so
            // keyword, paging and member scoping are left to GetByKeyword.
            Expression<Func<KelasDTO, bool>> where = c => c.KelasID > 0;

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            var rows = await Task.Run(() =>
            {
                // Sort is sent as one string, column then direction: SortCol "Name" and SortDir
                // "desc" give "Name desc". The manager fills totalRecords and totalRecordsFiltered
                // through the out parameters, and they are read only after the await.
                return kelasManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            // PageIndex and PageSize echo the request, so the client can match this page against
            // the two totals.
            resp.Data = new ApiResponseList<KelasDTO>
            {
                Records = rows,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<KelasDTO>>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Get List Kelas
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<KelasDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            // Binds the list request from the query string.
            return await GetKelas(value);
        }

        /// <summary>
        /// Get List Kelas
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/kelas/get")]
        [ResponseType(typeof(ApiResponse<KelasDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            // Returns the same list as Get, but binds the request from the body instead of the
            // query string.
            return await GetKelas(value);
        }

        /// <summary>
        /// Get Kelas by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Kelas</returns>
        [HttpGet]
        [Route("~/api/kelas/{id}")]
        [ResponseType(typeof(ApiResponse<KelasDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<KelasDTO> resp = new ApiResponse<KelasDTO>();

            // Only zero is rejected; any other id, negative included, goes to the manager. The
            // result is not checked for null, so a missing record comes back as Data null with
            // status 200.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var data = await Task.Run(() =>
            {
                return kelasManager.GetById(id, currentUser.MemberID);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;

            return new IDEActionResult<ApiResponse<KelasDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Create New Kelas
        /// </summary>
        /// <param name="value"></param>
        [HttpPost]
        [ResponseType(typeof(ApiResponse<KelasDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] KelasDTO value)
        {
            ApiResponse<KelasDTO> resp = new ApiResponse<KelasDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // Async flow is enabled so the ambient transaction follows the await into the
            // continuation. Without it, disposing the scope after an await that resumes on another
            // thread throws.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

                // Audit and ownership fields are taken from the caller and overwrite whatever the
                // body carried, so a record is created under the caller's own member.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                value.MemberID = currentUser.MemberID;

                var affectedRow = await Task.Run(() =>
                {
                    return kelasManager.Create(value);
                });
                // Zero affected rows counts as failure. The exception skips Complete, so disposing
                // the scope rolls back anything enlisted in it.
                if (affectedRow < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<KelasDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Update Kelas by Id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        [HttpPut]
        [ResponseType(typeof(ApiResponse<KelasDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] KelasDTO value)
        {
            ApiResponse<KelasDTO> resp = new ApiResponse<KelasDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            //vefiry exist data
            var existData = kelasManager.GetById(id, currentUser.MemberID);
            // Existence is checked by id together with the caller's MemberID, before and outside
            // the transaction, so a record owned by another member is answered with 404.
            if (existData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<KelasDTO>>(this.Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The key is taken from the stored record rather than the body, so the update hits
                // the record found above whatever KelasID the client sent. CreatedBy is left as
                // received.
                value.KelasID = existData.KelasID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var affectedRow = await Task.Run(() =>
                {
                    return kelasManager.Update(value);
                });
                if (affectedRow < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<KelasDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Delete Kelas by Id
        /// </summary>
        /// <param name="id"></param>
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<KelasDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<KelasDTO> resp = new ApiResponse<KelasDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            //vefiry exist data
            var existData = kelasManager.GetById(id, currentUser.MemberID);
            if (existData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<KelasDTO>>(this.Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The result of Delete is not used. The row count checked below comes from Save,
                // so Save has to follow Delete for the removal to be counted.
                kelasManager.Delete(id);
                var affectedRow = await Task.Run(() =>
               {
                    return kelasManager.Save();
                });

                if (affectedRow < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<KelasDTO>>(this.Request, resp, HttpStatusCode.OK);
        }
    }
}
