/*
 * Provides authorized endpoints to list, read, create, update and delete pengajar records for the
 * caller's member, with visibility narrowed by role code. GetPengajar serves both list routes. It
 * turns the request's Filters into an expression and adds role rules: "C" is limited to the
 * caller's cabang and "S" matches nothing. It then runs PengajarManager.GetByKeyword on a
 * thread-pool task. GetById applies the same role rules after fetching, by blanking the result.
 * Create, update and delete run their manager call inside a TransactionScope that completes only
 * when at least one row is affected; otherwise an ApiException is thrown and disposal rolls back.
 * CabangManager is used only to find the cabang of a role "C" user.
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

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class PengajarController : ApiController
    {
        /// <summary>
        /// Both managers are created in the constructor and reused by every action of this
        /// controller instance.
        /// </summary>
        private readonly PengajarManager pengajarManager;
        private readonly CabangManager cabangManager;

        public PengajarController()
        {
            pengajarManager = new PengajarManager();
            cabangManager = new CabangManager();
        }

        /// <summary>
        /// Builds the paged list for both the GET and POST list endpoints.
        /// </summary>
        private async Task<IHttpActionResult> GetPengajar(ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<Manager.Models.PengajarDTO>>();

            Expression<Func<Manager.Models.PengajarDTO, bool>> where = c => c.PengajarID > 0;

            // A missing request becomes an empty ApiRequestList, so the filter, sort and paging
            // reads below do not dereference null.
            value = value ?? new ApiRequestList();

            // ToExpression turns client-supplied filters into a predicate. When it yields null,
            // only the base condition and role rules apply.
            var filter = value.Filters.ToExpression<Manager.Models.PengajarDTO>();
            if (filter != null)
                where = where.And(filter);

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            //check apakah current user punya role cabang, jika iya, filter pengajar dengan cabang id yg sama
            if (currentUser.RoleCode == "C")
            {
                // Finds the cabang linked to the "C" user and restricts rows to its CabangID.
                var user = cabangManager.GetByUserId(currentUser.UserID, currentUser.MemberID);
                where = where.And(x => x.CabangID == user.CabangID);
            }
            else if (currentUser.RoleCode == "S")
            {
                //role siswa tidak bisa melihat data pengajar
                where = where.And(x => false);
            }

            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            // Runs the synchronous manager call on a thread-pool task. The out counts are assigned
            // inside the lambda and are read only after the await finishes.
            var q = await Task.Run(() => pengajarManager.GetByKeyword(where,
                value.SortCol + " " + value.SortDir,
                value.Skip, value.PageSize, value.Keyword,
                currentUser.MemberID, out totalRecords, out totalRecordsFiltered));

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            // PageIndex and PageSize echo the request, defaulting to 0.
            resp.Data = new ApiResponseList<Manager.Models.PengajarDTO>
            {
                Records = q, PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0, TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<Manager.Models.PengajarDTO>>>(Request, resp,
                HttpStatusCode.OK);
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<Manager.Models.PengajarDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var res = await GetPengajar(value);
            return res;
        }

        [Route("api/pengajar/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<Manager.Models.PengajarDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            var res = await GetPengajar(value);
            return res;
        }

        [Route("~/api/pengajar/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<Manager.Models.PengajarDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<Manager.Models.PengajarDTO>();

            // An ID of 0 is rejected as a bad request before any lookup.
            if (id == 0)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The fetch passes the caller's MemberID; role checks are applied to the result
            // afterwards.
            var q = await Task.Run(() => pengajarManager.GetById(id, currentUser.MemberID));

            // Role "S" never receives a record. Role "C" gets null unless the record's CabangID
            // matches their own; e.g. a "C" user in cabang 3 asking for a pengajar in cabang 5
            // gets null Data. In all cases the status stays 200.
            if (q != null && currentUser.RoleCode == "S")
                q = null;
            else if (q != null && currentUser.RoleCode == "C" && q.CabangID != cabangManager.GetByUserId(currentUser.UserID, currentUser.MemberID).CabangID)
                q = null;

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<Manager.Models.PengajarDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<Manager.Models.PengajarDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] Manager.Models.PengajarDTO value)
        {
            var resp = new ApiResponse<Manager.Models.PengajarDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

            // If Create reports no rows, the exception leaves the scope uncompleted and disposal
            // rolls back.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Audit and member fields are taken from the logged-in user, replacing whatever
                // the body carried.
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                value.MemberID = currentUser.MemberID;

                // Create returns an affected-row count, checked below.
                var status = await Task.Run(() => pengajarManager.Create(value));

                if (status < 1)
                    throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<Manager.Models.PengajarDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<Manager.Models.PengajarDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] Manager.Models.PengajarDTO value)
        {
            var resp = new ApiResponse<Manager.Models.PengajarDTO>();

            // The body's PengajarID must equal the route id; e.g. id 7 with a body PengajarID of 8
            // is rejected as Bad Request.
            if (value == null || value.PengajarID != id)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // This is a member-scoped existence check, and a null result returns a 404 envelope
            // before any transaction is opened.
            var q = pengajarManager.GetById(id, currentUser.MemberID);
            if (q == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<Manager.Models.PengajarDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                
                // Only UpdatedBy and MemberID are stamped here; CreatedBy is left as sent in the
                // body.
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                // An update count below 1 throws before Complete, so the scope rolls back.
                var status = await Task.Run(() => pengajarManager.Update(value));

                if (status < 1)
                    throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<Manager.Models.PengajarDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<Manager.Models.PengajarDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<Manager.Models.PengajarDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The same member-scoped existence check as Put, returning 404 when nothing is found.
            var q = pengajarManager.GetById(id, currentUser.MemberID);
            if (q == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<Manager.Models.PengajarDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Deletes by route id. An affected-row count below 1 throws inside the scope, so
                // Complete is skipped and the transaction is not committed.
                var status = await Task.Run(() => pengajarManager.Delete(id));

                if (status < 1)
                    throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<Manager.Models.PengajarDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
