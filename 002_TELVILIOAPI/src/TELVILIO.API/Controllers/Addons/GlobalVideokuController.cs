/*
 * Serves authenticated read endpoints under api/global/videoku for video package data. Each action
 * follows the same steps. It resolves the caller from the action context, reads connection strings
 * from configuration, builds a fresh GlobalService or PaketProgramManager, awaits one call, and
 * returns the result through IDEActionResult with HttpStatusCode.OK. Nothing is shared between
 * requests except configuration. The materi, soal and tugas actions call the same manager method
 * and differ only in the numeric second argument.
 */
using TELVILIO.Addon.Global;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Addon.Global.Model;
using TELVILIO.API.Custom;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers.Addons
{
    [RoutePrefix("api/global/videoku")]
    [Authorize]
    public class GlobalVideokuController : ApiController
    {
        /// <summary>
        /// The list request arrives as a POST body, not a query string, even though the method is
        /// named Get.
        /// </summary>
        [Route("")]
        [HttpPost]
        public async Task<IHttpActionResult> Get([FromBody] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // If either connection string name is missing from configuration, the indexer yields
            // null and reading ConnectionString throws before any service is built.
            var connTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var svc = new GlobalService(connTELVILIO, connGlobal, "");
            // The service already returns a complete ApiResponse, so this action passes it through
            // without adding its own status or message.
            var items = await svc.GetPaketKu(value, 1, currentUser);

            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(Request, items, HttpStatusCode.OK);
        }

        /// <summary>
        /// Attribute routing ranks literal segments such as "list" and "seq" ahead of this
        /// parameter segment, so those paths reach their own actions instead of this one.
        /// </summary>
        [Route("{tryoutKuID}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetByTryoutkuId(long tryoutKuID, [FromUri]ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            // Only the Global connection is needed here because PaketProgramManager is built from
            // that single string.
            var item = await manager.GetVideokuByTryoutkuId(tryoutKuID, value, currentUser);

            // Unlike the service-backed actions, this one wraps the manager's result itself, with
            // StatusCode 200 and Message "Success".
            var resp = new ApiResponse<TryoutKuDTO>
            {
                StatusCode = 200,
                Message = "Success",
                Data = item
            };

            return new IDEActionResult<ApiResponse<TryoutKuDTO>>(Request, resp, HttpStatusCode.OK);
        }

        //GlobalVideoKu List
        [Route("list")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetVideokuList([FromUri] VideoKuDto value, [FromUri]PaketProgramVideoListReq apiRequestList)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var svc = new GlobalService(connTELVILIO, connGlobal, "");
            var items = await svc.GetPageVideo(value, apiRequestList, currentUser);

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramVideoView>>>(
            Request, items, HttpStatusCode.OK);
        }

        /// <summary>
        /// ResponseType attributes only describe the response for API documentation and do not
        /// change what is returned.
        /// </summary>
        [Route("list/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketProgramVideoView>))]
        public async Task<IHttpActionResult> GetVideokuListId(int id, [FromUri] ApiRequestList apiRequestList)
        {
            var resp = new ApiResponse<PaketProgramVideoView>();
            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            resp.StatusCode = 200;
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // IncSummaryPaket comes from the query string and is handed straight to the manager,
            // which decides what to include.
            resp.Data = await manager.GetVideoKuId(id, currentUser, apiRequestList.IncSummaryPaket);

            return new IDEActionResult<ApiResponse<PaketProgramVideoView>>(
           Request, resp, HttpStatusCode.OK);
        }

        [Route("seq")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetVideokuSeqId([FromUri] int id, [FromUri] int seq)
        {
            var resp = new ApiResponse<PaketProgramVideoView>();
            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            resp.StatusCode = 200;
            resp.Data = await manager.GetVideoKuBySeq(id, seq, CustomAuthorize.GetCurrentUser(ActionContext));

            return new IDEActionResult<ApiResponse<PaketProgramVideoView>>(
           Request, resp, HttpStatusCode.OK);
        }

        [Route("materi/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetVideokuMateri(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            // The second argument 1 selects the materi variant of GetVideoMateri, while the soal
            // and tugas actions pass 2 and 3.
            var items = await manager.GetVideoMateri(id, 1, currentUser);

            var resp = new ApiResponse<List<PaketProgramVideoMateriView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = items
            };

            return new IDEActionResult<ApiResponse<List<PaketProgramVideoMateriView>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("soal/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetVideokuSoal(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            // The only difference from GetVideokuMateri is the value 2 passed here.
            var items = await manager.GetVideoMateri(id, 2, currentUser);

            var resp = new ApiResponse<List<PaketProgramVideoMateriView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = items
            };

            return new IDEActionResult<ApiResponse<List<PaketProgramVideoMateriView>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("tugas/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetVideokuTugas(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            // The only difference from the materi and soal actions is the value 3 passed here.
            var items = await manager.GetVideoMateri(id, 3, currentUser);

            var resp = new ApiResponse<List<PaketProgramVideoMateriView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = items
            };

            return new IDEActionResult<ApiResponse<List<PaketProgramVideoMateriView>>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
