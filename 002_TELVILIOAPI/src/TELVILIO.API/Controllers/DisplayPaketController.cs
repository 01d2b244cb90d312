/*
 * Serves create, read, update and delete endpoints for display packages, each scoped to the member
 * of the authenticated caller taken from the action context. Listing is reachable by GET with
 * query parameters or by POST with a body, and both routes go through one helper whose manager
 * call builds the whole response. Writes run inside a TransactionScope with async flow enabled, so
 * the ambient transaction follows the awaits and rolls back unless Complete is reached. Update and
 * delete first look the record up under the caller's member ID and answer 404 when it is absent.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class DisplayPaketController : ApiController
    {
        private readonly DisplayPaketManager manager;

        public DisplayPaketController()
        {
            manager = new DisplayPaketManager();
        }


        /// <summary>
        /// Shared by both list routes. The manager returns the complete ApiResponse holding the
        /// paged list, and this helper only supplies the caller's member ID and sends the result
        /// with HTTP 200.
        /// </summary>
        private async Task<IHttpActionResult> GetDisplayPaket(DisplayPaketRequest value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var resp = await manager.GetDisplayPaket(value, currentUser.MemberID);
            return new IDEActionResult<ApiResponse<ApiResponseList<DisplayPaketPagedDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("api/display-paket")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DisplayPaketDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] DisplayPaketRequest value)
        {
            return await GetDisplayPaket(value);
        }


        [Route("api/display-paket/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DisplayPaketDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] DisplayPaketRequest value)
        {
            return await GetDisplayPaket(value);
        }

        [Route("~/api/display-paket/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DisplayPaketDTO>))]
        public async Task<IHttpActionResult> GetById(string id)
        {
            var resp = new ApiResponse<DisplayPaketDTO>();
            // Only an empty id is rejected here. If the manager returns null, the response is
            // still 200 with null Data, because no check follows.
            if (string.IsNullOrEmpty(id))
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await Task.Run(() => manager.GetById(id, currentUser.MemberID));

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;

            return new IDEActionResult<ApiResponse<DisplayPaketDTO>>(Request, resp, HttpStatusCode.OK);
        }



        [Route("~/api/display-paket")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DisplayPaketDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] DisplayPaketDTO value)
        {
            var resp = new ApiResponse<DisplayPaketDTO>();
            if (value == null)
                throw new ApiException("Bad Request");

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // Overwrites the audit fields and the member ID with the caller's values, so
                // anything the client sent for them is ignored and the record belongs to the
                // caller's member.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;
                // Task.Run carries the execution context, so the transaction flowed by the scope
                // is still ambient inside the manager call.
                var data = await Task.Run(() => manager.Create(value));

                resp.Data = data;


                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<DisplayPaketDTO>>(Request, resp, HttpStatusCode.OK);
        }


        /// <summary>
        /// The route template has no {id}, so id is bound from the query string, e.g. PUT
        /// api/display-paket?id=5.
        /// </summary>
        [Route("~/api/display-paket")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<DisplayPaketDTO>))]
        public async Task<IHttpActionResult> Put(string id, [FromBody] DisplayPaketUpdDTO value)
        {
            var resp = new ApiResponse<DisplayPaketDTO>();
            if (value == null)
                throw new ApiException("Bad Request");

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The existence check uses the caller's member ID, so a record owned by another member
            // gets the same 404 as a missing one. This check runs before the transaction starts.
            var getData = await manager.GetById(id, currentUser.MemberID);
            if (getData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<DisplayPaketDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Copies the query id onto the body, so the manager updates the record that was
                // just checked regardless of any Id in the payload.
                value.Id = id;
                await manager.Update(value, currentUser);

                scope.Complete();
            }

            // Data is never set on success, so the body carries only the status and the message.
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<DisplayPaketDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/display-paket")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<DisplayPaketDTO>))]
        public async Task<IHttpActionResult> Delete(string id)
        {
            var resp = new ApiResponse<DisplayPaketDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // This member-scoped lookup is what limits deletion to the caller's own records,
            // because Delete itself receives only the id.
            var getData = await manager.GetById(id, currentUser.MemberID);
            if (getData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<DisplayPaketDTO>>(Request, resp, HttpStatusCode.NotFound);
            }


            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var success = await manager.Delete(id);
                // Throwing here leaves the using block without calling Complete, so disposing the
                // scope rolls back whatever the delete did.
                if (!success)
                    throw new ApiException("No row affected");


                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<DisplayPaketDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
