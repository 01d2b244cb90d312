/*
 * Exposes authorized endpoints under api/global/kelasonline that list the caller's packages and
 * return one package, its streaming sessions, its materi, soal and tugas entries, and its
 * participants. Every action first resolves the caller from the action context. It then reads
 * connection strings from configuration and builds a fresh GlobalService or PaketProgramManager
 * for that request alone, so nothing is shared between calls. GlobalService results arrive already
 * wrapped in an ApiResponse and are handed straight to IDEActionResult. PaketProgramManager
 * results are wrapped here with status 200 and message Success.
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
    [RoutePrefix("api/global/kelasonline")]
    [Authorize]
    public class GlobalKelasOnlineController : ApiController
    {
        //GlobalKelasOnline List
        [Route("")]
        [HttpPost]
        public async Task<IHttpActionResult> GetKelasOnline([FromBody] ApiRequestList value)
        {
            // Resolved from the current action context and passed to the service call below as its
            // user argument.
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // ConfigurationManager yields null for an unknown name, so a missing
            // TELVILIOConnection entry makes this line throw a NullReferenceException before any
            // query runs.
            var connTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var svc = new GlobalService(connTELVILIO, connGlobal, "");
            // The second argument is 2 here, while GlobalVideokuController passes 1 to this same
            // method; that value is the only difference between the two list endpoints' service
            // calls.
            var items = await svc.GetPaketKu(value, 2, currentUser);

            // items is already an ApiResponse, so it is returned without re-wrapping, always with
            // HTTP 200.
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(
            Request, items, HttpStatusCode.OK);
        }

        // GlobalKelasOnline Detail
        [Route("{tryoutKuID}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetKelasOnlineByTryoutkuId(long tryoutKuID, [FromUri] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            // Only the Global connection is read here because this path goes through
            // PaketProgramManager rather than GlobalService.
            var manager = new PaketProgramManager(connGlobal);

            var item = await manager.GetKelasOnlineByTryoutkuId(tryoutKuID, value, currentUser);

            // Status and message are fixed, and item is placed in Data exactly as the manager
            // returned it, including when it is null.
            var resp = new ApiResponse<TryoutKuDTO>
            {
                StatusCode = 200,
                Message = "Success",
                Data = item
            };

            return new IDEActionResult<ApiResponse<TryoutKuDTO>>(Request, resp, HttpStatusCode.OK);
        }

        // GlobalKelasOnline - StreamList
        [Route("list")]
        [HttpGet]
        public async Task<IHttpActionResult> GetKelasOnlineListByTryoutkuId([FromUri] KelasOnlineDto value, [FromUri] ApiRequestList apiRequestList)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var svc = new GlobalService(connTELVILIO, connGlobal, "");
            // value and apiRequestList are both bound from the same query string, so a parameter
            // name present in both types fills both.
            var items = await svc.GetPageKelasOnline(value, apiRequestList, currentUser);

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramStreamingView>>>(
            Request, items, HttpStatusCode.OK);
        }

        /// <summary>
        /// The materi, soal and tugas actions differ only in the type code passed to
        /// GetKelasOnlineMateri: 1, 2 and 3. For example, GET api/global/kelasonline/soal/5 becomes
        /// GetKelasOnlineMateri(5, 2, user).
        /// </summary>
        [Route("materi/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetKelasOnlineMateri(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            var items = await manager.GetKelasOnlineMateri(id, 1, currentUser);

            var resp = new ApiResponse<List<PaketProgramStreamingMateriView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = items
            };

            return new IDEActionResult<ApiResponse<List<PaketProgramStreamingMateriView>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("soal/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetKelasOnlineSoal(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            var items = await manager.GetKelasOnlineMateri(id, 2, currentUser);

            var resp = new ApiResponse<List<PaketProgramStreamingMateriView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = items
            };

            return new IDEActionResult<ApiResponse<List<PaketProgramStreamingMateriView>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("tugas/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetKelasOnlineTugas(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            var items = await manager.GetKelasOnlineMateri(id, 3, currentUser);

            var resp = new ApiResponse<List<PaketProgramStreamingMateriView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = items
            };

            return new IDEActionResult<ApiResponse<List<PaketProgramStreamingMateriView>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// This literal segment has the same single-segment shape as {tryoutKuID}; attribute
        /// routing ranks literal segments ahead of parameters, so peserta is not read as an id.
        /// </summary>
        [Route("peserta")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPeserta([FromUri] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connGlobal);

            // The paging request comes from the query string, and the manager's result is wrapped
            // here rather than in a service.
            var items = await manager.GetPeserta(value, currentUser);

            var resp = new ApiResponse<ApiResponseList<KelasOnlinePesertaDto>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = items
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<KelasOnlinePesertaDto>>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
