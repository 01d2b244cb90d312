/*
 * Serves article (Artikel) records over Web API to the signed-in caller. It supports listing
 * through GET with query-string binding or POST to api/artikel/get, fetching one record by id, and
 * create, update and delete. Every action reads the caller from the action context through
 * CustomAuthorize, and reads are filtered by its MemberID. Create, update and delete run inside an
 * ambient TransactionScope that is completed only after the manager call returns without error.
 * Each action wraps its outcome in ApiResponse and returns it through IDEActionResult with the
 * matching HTTP status.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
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
    public class ArtikelController : ApiController
    {
        /// <summary>
        /// Built once in the constructor and shared by every action of this controller instance.
        /// </summary>
        private readonly ArtikelManager manager;

        public ArtikelController()
        {
            manager = new ArtikelManager();
        }

        /// <summary>
        /// Shared by both listing endpoints. The manager builds the whole ApiResponse, including
        /// paging, so this method only passes the request and the caller's MemberID through, and it
        /// always answers 200.
        /// </summary>
        private async Task<IHttpActionResult> GetArtikel(ArtikelRequest value)
        {
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            ApiResponse<ApiResponseList<ArtikelPagedDTO>> resp = await manager.GetArtikel(value, currentUser.MemberID);

            return new IDEActionResult<ApiResponse<ApiResponseList<ArtikelPagedDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Binds the paging request from the query string. GetByMethodPost offers the same listing
        /// with the request in the body.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ArtikelDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ArtikelRequest value)
        {
            return await GetArtikel(value);
        }

        [Route("api/artikel/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ArtikelDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ArtikelRequest value)
        {
            return await GetArtikel(value);
        }

        /// <summary>
        /// The leading "~" makes this an absolute route, so any route prefix is ignored.
        /// </summary>
        [Route("~/api/artikel/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ArtikelDTO>))]
        public async Task<IHttpActionResult> GetById(string id)
        {
            ApiResponse<ArtikelDTO> resp = new ApiResponse<ArtikelDTO>();
            // Only null or empty ids are rejected; an id made of whitespace still reaches the
            // manager.
            if (string.IsNullOrEmpty(id))
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The result is not checked for null, so a missing or foreign record still answers 200
            // with null Data, unlike Put and Delete, which answer 404.
            var data = await Task.Run(() => manager.GetById(id, currentUser.MemberID));

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<ArtikelDTO>>(Request, resp, HttpStatusCode.OK);
        }


        [HttpPost]
        [ResponseType(typeof(ApiResponse<ArtikelDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] ArtikelDTO value)
        {
            ApiResponse<ArtikelDTO> resp = new ApiResponse<ArtikelDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaited manager call across threads. Without it, the work after the await would run
            // outside the scope.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                // These audit and owner fields are overwritten from the authenticated user, so any
                // values the client sent are ignored.
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var data = await Task.Run(() => manager.Create(value));

                resp.Data = data;

                // This line is reached only if Create did not throw. Otherwise the scope is
                // disposed uncompleted, and work enlisted in it is rolled back.
                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<ArtikelDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<ArtikelDTO>))]
        public async Task<IHttpActionResult> Put(string id, [FromBody] ArtikelUpdDTO value)
        {
            ApiResponse<ArtikelDTO> resp = new ApiResponse<ArtikelDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The existence check is filtered by the caller's MemberID and runs before the
            // transaction opens. An id owned by another member therefore gets a 404 before any
            // write.
            ArtikelDTO item = await manager.GetById(id, currentUser.MemberID);
            if (item == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<ArtikelDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The id from the URL overrides any Id sent in the body.
                value.Id = id;
                // The manager receives the whole CurrentUser rather than pre-stamped audit fields.
                await Task.Run(() => manager.Update(value,currentUser));

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<ArtikelDTO>>(Request, resp, HttpStatusCode.OK);
        }

       

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<ArtikelDTO>))]
        public async Task<IHttpActionResult> Delete(string id)
        {
            ApiResponse<ArtikelDTO> resp = new ApiResponse<ArtikelDTO>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            ArtikelDTO item = await manager.GetById(id, currentUser.MemberID);

            if (item == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<ArtikelDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The delete passes only the id, so restricting it to the caller's member rests on
                // the GetById check above. A false result throws before Complete, which leaves the
                // scope uncompleted.
                var x = await manager.Delete(id);
                if (!x)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<ArtikelDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
