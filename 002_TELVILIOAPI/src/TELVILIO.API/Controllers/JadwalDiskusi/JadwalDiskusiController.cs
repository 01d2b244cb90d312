/*
 * Manages discussion schedule records for the authenticated caller, scoping every lookup and list
 * query by the caller's MemberID. Listing narrows further by role: role code C sees only the
 * branch (CabangID) linked to the user through CabangManager, and role S sees only its own
 * SiswaID. Other roles see every record of the member. Create and update run inside a
 * TransactionScope that completes only when the manager reports at least one affected row. Delete
 * stages the removal and commits it with Save.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class JadwalDiskusiController : ApiController
    {
        private readonly JadwalDiskusiManager jadwalDiskusiManager;
        /// <summary>
        /// This manager is only used to resolve the branch of a role C user while listing.
        /// </summary>
        private readonly CabangManager cabangManager;

        public JadwalDiskusiController()
        {
            jadwalDiskusiManager = new JadwalDiskusiManager();
            cabangManager = new CabangManager();
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalDiskusiDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<JadwalDiskusiDTO>>();
            // This is the base filter. Role clauses are appended with the And extension, so they
            // narrow it and never widen it.
            System.Linq.Expressions.Expression<Func<JadwalDiskusiDTO, bool>> where = m => m.JadwalDiskusiID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // For example, a role C user whose branch record has CabangID 5 sees only schedules
            // with CabangID 5.
            if (currentUser.RoleCode == "C")
            {
                // The branch is found from the user's ID within the caller's member.
                var user = cabangManager.GetByUserId(currentUser.UserID, currentUser.MemberID);
                where = where.And(x => x.CabangID == user.CabangID);
            }
            else if (currentUser.RoleCode == "S")
            {
                where = where.And(x => x.SiswaID == currentUser.SiswaID);
            }

            int totalRecords = 0, totalRecordsFiltered = 0;
            // Unlike the gallery list, this call runs synchronously on the request thread. The
            // sort string is again column and direction joined by a space.
            var list = jadwalDiskusiManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<JadwalDiskusiDTO>()
            {
                Records = list,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<JadwalDiskusiDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/jadwalDiskusi/{id}")]
        [ResponseType(typeof(ApiResponse<JadwalDiskusiDTO>))]
        [HttpGet]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<JadwalDiskusiDTO>();
            // An id of 0 is rejected. The manager's result for any other id, null included, is
            // returned with status 200.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var data = jadwalDiskusiManager.GetById(id, currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<JadwalDiskusiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [ResponseType(typeof(ApiResponse<JadwalDiskusiDTO>))]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromBody] JadwalDiskusiDTO value)
        {
            var resp = new ApiResponse<JadwalDiskusiDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across
            // awaits. If the scope is disposed without Complete, as when ApiException is thrown,
            // the work enlisted in it is rolled back.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // Audit and ownership fields are set from the authenticated user inside the scope,
                // before Create.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                value.MemberID = currentUser.MemberID;

                int result = jadwalDiskusiManager.Create(value);

                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<JadwalDiskusiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [ResponseType(typeof(ApiResponse<JadwalDiskusiDTO>))]
        [HttpPut]
        public async Task<IHttpActionResult> Put(long id, [FromBody] JadwalDiskusiDTO value)
        {
            var resp = new ApiResponse<JadwalDiskusiDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var existingData = jadwalDiskusiManager.GetById(id, currentUser.MemberID);

            if (existingData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<JadwalDiskusiDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            // The body ID must equal the route id. Because this check runs after the existence
            // lookup, a missing record gives 404 even when the IDs also differ.
            if (value.JadwalDiskusiID != id)
            {
                throw new ApiException("Bad Request");
            }

            // The update commits only if Update reports at least one row; a zero count throws
            // before Complete and leaves the scope uncommitted.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                int result = jadwalDiskusiManager.Update(value);

                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<JadwalDiskusiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [ResponseType(typeof(ApiResponse<JadwalDiskusiDTO>))]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<JadwalDiskusiDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var existingData = jadwalDiskusiManager.GetById(id, currentUser.MemberID);

            if (existingData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<JadwalDiskusiDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            // Delete only stages the removal, and Save must follow to perform it and return the
            // affected-row count.
            jadwalDiskusiManager.Delete(id);
            int result = jadwalDiskusiManager.Save();

            if (result < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<JadwalDiskusiDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
