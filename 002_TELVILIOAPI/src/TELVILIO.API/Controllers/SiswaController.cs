/*
 * Exposes HTTP endpoints that list, read, create, update and delete siswa records and return the
 * caller's photo URL, passing all data access to SiswaManager and CabangManager. The list
 * endpoints turn client filters into a LINQ predicate, then narrow it by the caller's role from
 * CustomAuthorize: role "C" is limited to the caller's CabangID and role "S" to the caller's own
 * SiswaID. Single-record reads reject id 0 and stop role "S" callers from reading another SiswaID.
 * Create and update stamp the caller's UserID and MemberID onto the DTO. Create, update and delete
 * run the manager call inside a TransactionScope that is completed only when at least one row is
 * affected.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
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
    /// <summary>
    /// The class-level attribute applies to every action, so each one can read the caller through
    /// CustomAuthorize.GetCurrentUser.
    /// </summary>
    [Authorize]
    public class SiswaController : ApiController
    {
        private readonly SiswaManager siswaManager;
        private readonly CabangManager cabangManager;
        public SiswaController()
        {
            // Both managers are created in the constructor, so each controller instance has its
            // own pair.
            siswaManager = new SiswaManager();
            cabangManager = new CabangManager();
        }

        /// <summary>
        /// Shared by the GET and POST list endpoints, so both apply the same filtering, role
        /// narrowing and paging.
        /// </summary>
        private async Task<IHttpActionResult> GetSiswa(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<SiswaPageDTO>> resp = new ApiResponse<ApiResponseList<SiswaPageDTO>>();
            // The base predicate excludes rows whose SiswaID is 0 or negative; GetSimple starts
            // from true instead.
            Expression<Func<SiswaPageDTO, bool>> where = c => c.SiswaID > 0;
            // A null predicate means the client filters added nothing, and only the base and role
            // conditions apply.
            var predicate = value.Filters.ToExpression<SiswaPageDTO>();
            if (predicate != null)
            {
                where = where.And(predicate);
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Callers whose RoleCode is neither "C" nor "S" get no extra row restriction here;
            // only the MemberID passed to the manager narrows their results.
            if (currentUser.RoleCode == "C")
            {
                // The lambda below captures the cabang variable, so CabangID is read when the
                // manager evaluates or translates the expression.
                var cabang = cabangManager.GetByUserId(currentUser.UserID, currentUser.MemberID);
                where = where.And(x => x.CabangID == cabang.CabangID);
            }
            else if (currentUser.RoleCode == "S")
            {
                where = where.And(x => x.SiswaID == currentUser.SiswaID);
            }
            // Both counts are filled through out parameters. The response below reports
            // totalRecordsFiltered for both TotalRecords and TotalRecordsFiltered.
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            // The sort string joins column and direction with a space; for example, SortCol "Nama"
            // and SortDir "desc" give "Nama desc". Task.Run moves the synchronous manager call
            // onto a thread-pool thread.
            var data = await Task.Run(() => { return siswaManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered); });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<SiswaPageDTO>
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecordsFiltered,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<SiswaPageDTO>>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        // GET
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            // The query string is bound into ApiRequestList, then handled exactly like the POST
            // variant.
            return await GetSiswa(value);
        }

        [Route("api/siswa/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            // Same handling as Get, but the request arrives in the body, so large filter lists
            // need not fit in the URL.
            return await GetSiswa(value);
        }

        [Route("api/siswa/get-simple")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> GetSimple([FromBody] ApiRequestList value)
        {
            ApiResponse<ApiResponseList<SiswaPageDTO>> resp = new ApiResponse<ApiResponseList<SiswaPageDTO>>();
            // Unlike GetSiswa, there is no SiswaID > 0 base condition. The rows come from
            // GetSimpleByKeyword rather than GetByKeyword.
            Expression<Func<SiswaPageDTO, bool>> where = c => true;
            var predificate = value.Filters.ToExpression<SiswaPageDTO>();
            if (predificate != null)
            {
                where = where.And(predificate);
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            if (currentUser.RoleCode == "C")
            {
                var cabang = cabangManager.GetByUserId(currentUser.UserID, currentUser.MemberID);
                where = where.And(x => x.CabangID == cabang.CabangID);
            }
            else if (currentUser.RoleCode == "S")
            {
                where = where.And(x => x.SiswaID == currentUser.SiswaID);
            }
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            // Same sort-string building and out-parameter counts as GetSiswa.
            var data = await Task.Run(() => { return siswaManager.GetSimpleByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered); });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<SiswaPageDTO>
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecordsFiltered,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<SiswaPageDTO>>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );

        }

        // GET by Id
        [Route("~/api/siswa/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> GetById(int id)
        {
            ApiResponse<SiswaDTO> resp = new ApiResponse<SiswaDTO>();
            // An id of 0 is rejected before any lookup.
            if (id == 0)
                throw new ApiException("Bad Request");
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // If the caller's SiswaID is null, the lifted comparison null != id is true, so a role
            // "S" caller without a SiswaID is always rejected.
            if (currentUser.RoleCode == "S" && currentUser.SiswaID != id)
                throw new ApiException("Bad Request");
            // A missing record still yields status 200, with null Data.
            var data = await Task.Run(() => { return siswaManager.GetById(id, currentUser.MemberID); });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;


            return new IDEActionResult<ApiResponse<SiswaDTO>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        [Route("~/api/siswa/full/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> GetFullById(long id)
        {
            ApiResponse<SiswaDTO> resp = new ApiResponse<SiswaDTO>();
            // The checks match GetById, but the id is a long and the data comes from GetFullById.
            if (id == 0)
                throw new ApiException("Bad Request");
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            if (currentUser.RoleCode == "S" && currentUser.SiswaID != id)
                throw new ApiException("Bad Request");
            var data = await Task.Run(() => { return siswaManager.GetFullById(id, currentUser.MemberID); });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;


            return new IDEActionResult<ApiResponse<SiswaDTO>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        /// <summary>
        /// Shared by the GET and POST username endpoints.
        /// </summary>
        private async Task<IHttpActionResult> GetByUsername(string username)
        {
            ApiResponse<SiswaDTO> resp = new ApiResponse<SiswaDTO>();
            if (string.IsNullOrEmpty(username))
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await Task.Run(() => { return siswaManager.GetByUsername(username, currentUser.MemberID); });
            // The ownership check comes after the lookup because the record's SiswaID is known
            // only once it is fetched. When data is null, the check is skipped and the response is
            // 200 with null Data.
            if (currentUser.RoleCode == "S" && data != null && currentUser.SiswaID != data.SiswaID)
                throw new ApiException("Bad Request");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;


            return new IDEActionResult<ApiResponse<SiswaDTO>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        [Route("~/api/siswa/username/{username}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> GetByUsernameMethodGet(string username)
        {
            return await GetByUsername(username);
        }

        [Route("~/api/siswa/username")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> GetByUsernameMethodPost([FromBody]UserDTO value)
        {
            // The username is taken from the UserDTO body, so it need not appear in the URL.
            return await GetByUsername(value.Username);
        }

        // POST
        [HttpPost]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] SiswaDTO value)
        {
            ApiResponse<SiswaDTO> resp = new ApiResponse<SiswaDTO>();
            if (value == null)
                throw new ApiException("Bad Request");

            // AsyncFlowOption.Enabled lets the ambient transaction flow across the await and into
            // the Task.Run callback. If the scope is disposed without Complete, for example after
            // an exception, the work is rolled back.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // Values sent for CreatedBy and MemberID in the body are overwritten with the
                // caller's identity.
                value.CreatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                int result = await Task.Run(() => { return siswaManager.Create(value); });
                // A result below 1 throws before Complete, so the scope rolls back.
                if (result < 1)
                    throw new ApiException("No row affected");

                scope.Complete();
            }
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<SiswaDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.OK
                    );
        }

        // PUT
        [HttpPut]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> Put(int id, [FromBody] SiswaDTO value)
        {
            ApiResponse<SiswaDTO> resp = new ApiResponse<SiswaDTO>();
            if (value == null)
                throw new ApiException("Bad Request");
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The existence check runs synchronously and outside the transaction, using the
            // caller's MemberID. When it returns null, the request ends with 404 and no update is
            // attempted.
            var data = siswaManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<SiswaDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.NotFound
                    );
            }
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The route id overrides any SiswaID in the body, so the record that was checked
                // above is the one updated.
                value.SiswaID = id;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                int result = await Task.Run(() => { return siswaManager.Update(value); });
                if (result < 1)
                    throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<SiswaDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.OK
                    );
        }

        // DELETE
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<SiswaDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            ApiResponse<SiswaDTO> resp = new ApiResponse<SiswaDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The caller's MemberID is used only in this lookup; Delete below receives just the
            // id.
            var data = siswaManager.GetById(id, currentUser.MemberID);
            if (data == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<SiswaDTO>>
                    (
                        Request,
                        resp,
                        HttpStatusCode.NotFound
                    );
            }
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // A result below 1 throws inside the scope, so nothing is committed.
                int result = await Task.Run(() => { return siswaManager.Delete(id); });
                if (result < 1)
                    throw new ApiException("No row affected");
                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<SiswaDTO>>
                (
                    Request,
                    resp,
                    HttpStatusCode.OK
                );
        }

        /// <summary>
        /// Takes no id; the record is the one tied to the authenticated caller.
        /// </summary>
        [Route("~/api/foto-saya")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> GetFotoProfil()
        {
            ApiResponse<string> resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var siswaId = currentUser.SiswaID;

            // A caller with a null SiswaID is looked up as id 0.
            var result = await Task.Run(() => { return siswaManager.GetUrlFotoSiswa(siswaId ?? 0); });
            // When the manager finds no URL, an ApiException with no message is thrown rather than
            // returning a null Data payload.
            if (result == null)
                throw new ApiException();
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = result;
            return new IDEActionResult<ApiResponse<string>>
            (
                Request,
                resp,
                HttpStatusCode.OK
            );

        }
    }
}
