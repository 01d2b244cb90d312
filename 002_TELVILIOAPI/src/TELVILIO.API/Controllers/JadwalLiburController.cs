/*
 * Provides authorized create, read, update and delete over JadwalLiburDTO records through
 * JadwalLiburManager. It passes the caller's MemberID, taken from CustomAuthorize, to the list and
 * lookup calls and stamps it on created and updated records. Listing comes in two forms: GET with
 * query-string parameters and POST with a body. Both feed one private helper that builds a paged
 * ApiResponseList. Update and delete look the record up first and answer 404 when it is not found.
 * Any write that reports fewer than one affected row becomes an ApiException. Most manager calls
 * are run on the thread pool with Task.Run.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class JadwalLiburController : ApiController
    {
        private readonly JadwalLiburManager liburManager;

        public JadwalLiburController()
        {
            liburManager = new JadwalLiburManager();
        }

        private async Task<IHttpActionResult> GetJadwalLibur(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<JadwalLiburDTO>> resp = new ApiResponse<ApiResponseList<JadwalLiburDTO>>();

            // The base predicate matches every record with a positive ID; keyword, paging and
            // member narrowing go to GetByKeyword as separate arguments.
            Expression<Func<JadwalLiburDTO, bool>> where = c => c.JadwalLiburID > 0;
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // These locals are assigned through the out parameters inside the Task.Run lambda and
            // read only after the await, so they hold the manager's counts by the time the
            // response is built.
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            var datas = await Task.Run(() => {
                // The sort string is the column and the direction joined by a space: SortCol
                // "CreatedDate" with SortDir "desc" gives "CreatedDate desc".
                return liburManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            // PageIndex and PageSize echo the request values and fall back to 0 through the
            // null-conditional.
            resp.Data = new ApiResponseList<JadwalLiburDTO>()
            {
                Records = datas,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<JadwalLiburDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Binds paging, sort and keyword from the query string; GetByMethodPost takes the same
        /// ApiRequestList from the body, and both produce identical responses.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalLiburDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            return await GetJadwalLibur(value);
        }

        [Route("api/jadwallibur/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalLiburDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            return await GetJadwalLibur(value);
        }

        [Route("~/api/jadwallibur/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalLiburDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<JadwalLiburDTO> resp = new ApiResponse<JadwalLiburDTO>();
            // Only 0 is rejected here; any other id reaches the manager, and whatever GetById
            // returns, including null, is sent as Data with status 200.
            if (id == 0)
                throw new ApiException("Bad Request");

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await Task.Run(() => {
                return liburManager.GetById(id, currentUser.MemberID);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<JadwalLiburDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalLiburDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] JadwalLiburDTO value)
        {
            ApiResponse<JadwalLiburDTO> resp = new ApiResponse<JadwalLiburDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Audit and ownership fields come from the authenticated user and replace any values
            // the request body carried.
            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            var result = await Task.Run(() => {
                return liburManager.Create(value);
            });
            // Create returns a count, and fewer than one row is reported as an ApiException
            // instead of a 200; the success response carries no Data.
            if (result < 1)
                throw new ApiException("No row affected");

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<JadwalLiburDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<JadwalLiburDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] JadwalLiburDTO value)
        {
            ApiResponse<JadwalLiburDTO> resp = new ApiResponse<JadwalLiburDTO>();

            if (value == null)
                throw new ApiException("Bad Request");

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // This lookup runs synchronously, before the Task.Run update, and supplies the stored
            // ID.
            var dataExist = liburManager.GetById(id, currentUser.MemberID);

            if (dataExist == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<JadwalLiburDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            // The stored record's ID overwrites the body's JadwalLiburID, so the route id decides
            // which record is updated; CreatedBy is not set on this path.
            value.JadwalLiburID = dataExist.JadwalLiburID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            var result = await Task.Run(() => {
                return liburManager.Update(value);
            });
            if (result < 1)
                throw new ApiException("No row affected");

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<JadwalLiburDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<JadwalLiburDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<JadwalLiburDTO> resp = new ApiResponse<JadwalLiburDTO>();

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var dataExist = liburManager.GetById(id, currentUser.MemberID);
            if (dataExist == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<JadwalLiburDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            // Delete is called first and then Save; the number Save returns is what gets checked,
            // so a Save that affects no rows raises ApiException.
            liburManager.Delete(id);
            var result = await Task.Run(() => {
                return liburManager.Save();
            });
            if (result < 1)
                throw new ApiException("No row affected");

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<JadwalLiburDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
