/*
 * Exposes attendance records (AbsensiViewDTO and related DTOs) over ASP.NET Web API for
 * authenticated callers. Every action first resolves the caller through
 * CustomAuthorize.GetCurrentUser, and most pass the caller's MemberID down to the single
 * AbsensiManager field. Manager calls run through Task.Run, and writes run inside a
 * TransactionScope that is completed only when the manager reports at least one affected row.
 * Results are wrapped in ApiResponse and returned through IDEActionResult, while invalid input
 * surfaces as an ApiException.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class AbsensiController : ApiController
    {
        /// <summary>
        /// Created in the constructor, so each controller instance owns its own manager and shares
        /// it across the actions of that instance.
        /// </summary>
        private readonly AbsensiManager absensiManager;

        #region Constructor
        public 
            AbsensiController()
        {
            absensiManager = new AbsensiManager();
        }
        #endregion

        #region Implementation Methods
        /// <summary>
        /// Shared by the GET and POST list endpoints. It builds one predicate from a role rule plus
        /// the client filters, then has the manager apply the sort, paging and keyword. It returns
        /// the page together with two totals taken from out parameters.
        /// </summary>
        private async Task<IHttpActionResult> GetAbsensi(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<AbsensiViewDTO>> resp = new ApiResponse<ApiResponseList<AbsensiViewDTO>>();
            // The root condition matches any positive id and gives a non-null expression that
            // later conditions can be And-ed onto.
            System.Linq.Expressions.Expression<Func<AbsensiViewDTO, bool>> where = c => c.AbsensiID > 0;

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            // Callers with role code "S" or "P" see only rows whose UserID is their own, while
            // other roles get no user restriction here.
            if (currentUser.RoleCode == "S" || currentUser.RoleCode == "P")
            {
                where = where.And(x => x.UserID == currentUser.UserID);
            }

            // ToExpression can yield null when there is nothing to filter on, in which case the
            // predicate stays as it was.
            var wherein = value.Filters.ToExpression<AbsensiViewDTO>();
            if (wherein != null)
            {
                where = where.And(wherein);
            }

            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            // The sort string is the column and direction joined by a space, for example SortCol
            // "AbsensiID" and SortDir "desc" give "AbsensiID desc". The out variables are captured
            // by the lambda and are only read after the await has finished.
            var q = await Task.Run(() => absensiManager.GetByKeyword(where, $"{value.SortCol} {value.SortDir}", value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered));

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<AbsensiViewDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<AbsensiViewDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region GET Methods
        [HttpGet]
        [ResponseType(typeof(ApiResponse<AbsensiViewDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            // The query-string variant of the list endpoint.
            return await GetAbsensi(value);
        }

        [Route("api/absensi/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<AbsensiViewDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            // The same list logic, but it reads the request from the body, which lets larger
            // filter sets be sent than a query string allows.
            return await GetAbsensi(value);
        }

        [Route("~/api/absensi/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<AbsensiViewDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<AbsensiViewDTO> resp = new ApiResponse<AbsensiViewDTO>();

            // Only an id of 0 is rejected here, and negative ids go on to the lookup.
            if (id == 0)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            // MemberID goes to the manager together with the id so that the lookup is limited to
            // the caller's member.
            var q = await Task.Run(() => absensiManager.GetById(id, currentUser.MemberID));
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<AbsensiViewDTO>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region POST Methods
        [HttpPost]
        [ResponseType(typeof(ApiResponse<AbsensiViewDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] AbsensiCreateDTO value)
        {
            ApiResponse<AbsensiViewDTO> resp = new ApiResponse<AbsensiViewDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

            // AsyncFlowOption.Enabled lets the ambient transaction follow the await. Without it,
            // disposing the scope after resuming on another thread throws.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                CurrentUser currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

                // These fields are overwritten from the caller's identity, so any values the
                // client sent for them are discarded.
                value.CreatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var status = await Task.Run(() => absensiManager.Create(value));
                // Throwing before scope.Complete means that disposing the scope rolls the
                // transaction back.
                if (status < 1) throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            // Create returns only a row count, so the success response carries no Data.
            return new IDEActionResult<ApiResponse<AbsensiViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/absensi/hadir")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<AbsensiViewDTO>))]
        public async Task<IHttpActionResult> PostHadir([FromBody] AbsensiCheckInDTO value)
        {
            ApiResponse<AbsensiViewDTO> resp = new ApiResponse<AbsensiViewDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                CurrentUser currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

                // The whole CurrentUser is handed to the manager instead of copying fields onto
                // the DTO as Post does.
                var status = await Task.Run(() => absensiManager.CreateHadir(value, currentUser));
                if (status < 1) throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<AbsensiViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/absensi/checkout/{id}")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> CheckOut(int id)
        {
            ApiResponse<string> resp = new ApiResponse<string>();

            if (id == 0)
                throw new ApiException("Bad Request");

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                CurrentUser currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

                // The check-out DTO is built solely from the route id, so no request body is read.
                var checkOutDTO = new AbsensiCheckOutDTO
                {
                    AbsensiID = id
                };

                // A null UserID is passed as 0.
                var status = await Task.Run(() => absensiManager.CheckOut(checkOutDTO, currentUser.UserID ?? 0));
                if (status < 1) throw new ApiException("No row affected or invalid attendance record");

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Check-out successful";
            resp.Data = "Attendance check-out completed";

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Only siswaID comes from the route, while startDate and endDate are bound from the query
        /// string.
        /// </summary>
        [Route("~/api/absensi/siswa/{siswaID}/daterange")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<List<AbsensiViewDTO>>))]
        public async Task<IHttpActionResult> GetBySiswaAndDateRange(int siswaID, DateTime startDate, DateTime endDate)
        {
            ApiResponse<List<AbsensiViewDTO>> resp = new ApiResponse<List<AbsensiViewDTO>>();

            if (siswaID == 0)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var q = await Task.Run(() => absensiManager.GetBySiswaAndDateRange(siswaID, startDate, endDate, currentUser.MemberID));
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = q;

            return new IDEActionResult<ApiResponse<List<AbsensiViewDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/absensi/today")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<AbsensiDTO>))]
        public async Task<IHttpActionResult> GetTodayAttendance()
        {
            ApiResponse<AbsensiDTO> resp = new ApiResponse<AbsensiDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            
            // The endpoint works only for callers whose identity carries a SiswaID, and everyone
            // else gets an ApiException.
            if (!currentUser.SiswaID.HasValue)
                throw new ApiException("Student ID not found");

            var q = await Task.Run(() => absensiManager.GetTodayAttendance(currentUser.SiswaID.Value, currentUser.MemberID));
            resp.StatusCode = 200;
            resp.Message = "Success";
            // The manager's result is explicitly cast to AbsensiDTO to match the declared response
            // type of this action.
            resp.Data = (AbsensiDTO)q;

            return new IDEActionResult<ApiResponse<AbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region PUT Methods
        [HttpPut]
        [ResponseType(typeof(ApiResponse<AbsensiViewDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] AbsensiUpdateDTO value)
        {
            ApiResponse<AbsensiViewDTO> resp = new ApiResponse<AbsensiViewDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            // The route id and the body's AbsensiID must agree, which prevents the update from
            // targeting a different record than the one in the URL.
            if (value.AbsensiID != id)
                throw new ApiException("Bad Request");

            // The existence check runs synchronously and outside the transaction, and it is scoped
            // by MemberID, so a record that belongs to another member produces a 404 rather than
            // an update.
            var data = absensiManager.GetById(id, currentUser.MemberID);

            if (data == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<AbsensiViewDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // UpdatedBy is taken from the token, so the client cannot set it.
                value.UpdatedBy = currentUser.UserID;

                var status = await Task.Run(() => absensiManager.Update(value));
                if (status < 1) throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<AbsensiViewDTO>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region DELETE Methods
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<AbsensiDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<AbsensiDTO> resp = new ApiResponse<AbsensiDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            // Delete has no id == 0 guard, so an id of 0 falls through to this lookup and returns
            // 404 when no record is found.
            var data = absensiManager.GetById(id, currentUser.MemberID);

            if (data == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<AbsensiDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Delete only stages the removal, and the affected-row count comes from Save, so
                // Save must follow Delete inside the same scope for the check below to mean
                // anything.
                absensiManager.Delete(id);
                var status = await Task.Run(() => absensiManager.Save());
                if (status < 1) throw new ApiException("No row affected");

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<AbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion
    }
}
