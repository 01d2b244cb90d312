/*
 * Serves an authorized REST resource for Silabus records: a paged list by GET query string, a
 * lookup by id, and create, update and delete. Each action reads the caller through
 * CustomAuthorize.GetCurrentUser and passes the caller's MemberID to a SilabusManager. The call
 * runs via Task.Run, and its outcome is wrapped in an ApiResponse returned through
 * IDEActionResult. Writes here use no TransactionScope; a write counts as failed when the manager
 * reports fewer than one affected row. Update and delete first look up the record for that member
 * and return 404 when none is found.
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
    [Authorize]
    public class SilabusController : ApiController
    {
        /// <summary>
        /// Assigned once in the constructor; Web API makes a controller per request, so the manager
        /// is not shared between requests.
        /// </summary>
        private readonly SilabusManager silabusManager;
        public SilabusController()
        {
            silabusManager = new SilabusManager();
        }

        /// <summary>
        /// Get List Silabus
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SilabusDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            ApiResponse<ApiResponseList<SilabusDTO>> resp = new ApiResponse<ApiResponseList<SilabusDTO>>();

            // Base predicate for the list; no request filters are combined with it in this
            // controller.
            Expression<Func<SilabusDTO, bool>> where = c => c.SilabusID > 0;

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            var rows = await Task.Run(() =>
            {
                // No keyword is passed: GetByKeyword gets the base predicate, the sort string (for
                // example "Name desc" from SortCol "Name" and SortDir "desc"), skip, page size and
                // MemberID. It fills both totals through out parameters, which are read after the
                // await.
                return silabusManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            // PageIndex and PageSize are copied from the request next to the totals so the client
            // can page through the results.
            resp.Data = new ApiResponseList<SilabusDTO>
            {
                Records = rows,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<SilabusDTO>>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Get Silabus by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Silabus</returns>
        [HttpGet]
        [Route("~/api/silabus/{id}")]
        [ResponseType(typeof(ApiResponse<SilabusDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<SilabusDTO> resp = new ApiResponse<SilabusDTO>();

            // Only an id of zero is refused. A record the manager does not return still yields
            // status 200 with null Data.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var data = await Task.Run(() =>
            {
                return silabusManager.GetById(id, currentUser.MemberID);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;

            return new IDEActionResult<ApiResponse<SilabusDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Create New Silabus
        /// </summary>
        /// <param name="value"></param>
        [HttpPost]
        [ResponseType(typeof(ApiResponse<SilabusDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] SilabusDTO value)
        {
            ApiResponse<SilabusDTO> resp = new ApiResponse<SilabusDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // The caller's identity replaces the audit and ownership fields from the body, so
            // creation always happens under the caller's member.
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            value.MemberID = currentUser.MemberID;

            // Without a TransactionScope, Create runs directly; the check below only turns a zero
            // count into an ApiException after Create returns.
            var affectedRow = await Task.Run(() =>
            {
                return silabusManager.Create(value);
            });
            if (affectedRow < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<SilabusDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Update Silabus by Id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        [HttpPut]
        [ResponseType(typeof(ApiResponse<SilabusDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] SilabusDTO value)
        {
            ApiResponse<SilabusDTO> resp = new ApiResponse<SilabusDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            //vefiry exist data
            var existData = silabusManager.GetById(id, currentUser.MemberID);
            // The existence check uses id and MemberID, so a record owned by another member
            // answers 404 and is never updated.
            if (existData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<SilabusDTO>>(this.Request, resp, HttpStatusCode.NotFound);
            }

            // The key comes from the stored record, so the update hits the record found above
            // regardless of the body's SilabusID. UpdatedBy and MemberID come from the caller;
            // CreatedBy is not set here.
            value.SilabusID = existData.SilabusID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;

            var affectedRow = await Task.Run(() =>
            {
                return silabusManager.Update(value);
            });
            if (affectedRow < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<SilabusDTO>>(this.Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Delete Silabus by Id
        /// </summary>
        /// <param name="id"></param>
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<SilabusDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<SilabusDTO> resp = new ApiResponse<SilabusDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            //vefiry exist data
            var existData = silabusManager.GetById(id, currentUser.MemberID);
            if (existData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<SilabusDTO>>(this.Request, resp, HttpStatusCode.NotFound);
            }

            // Delete's result is not used. The affected count comes from Save, so Save has to run
            // after Delete for the removal to be counted.
            silabusManager.Delete(id);
            var affectedRow = await Task.Run(() =>
            {
                return silabusManager.Save();
            });
            // Fewer than one row from Save is reported as an ApiException instead of a success
            // response.
            if (affectedRow < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<SilabusDTO>>(this.Request, resp, HttpStatusCode.OK);
        }
    }
}
