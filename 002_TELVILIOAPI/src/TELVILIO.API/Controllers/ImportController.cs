/*
 * Exposes four POST endpoints that accept multipart uploads and pass them to import services for
 * siswa, siswa-v2, pengajar and jadwal-kelas data. Each action first checks that the request body
 * is MIME multipart, and rejects anything else with 415 Unsupported Media Type before any service
 * runs. The services receive only the current user from CustomAuthorize, not the request content.
 * Whatever ApiResponse<string> they return is wrapped in an IDEActionResult with HTTP 200. The
 * controller carries [Authorize], so every route needs an authenticated caller.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public partial class ImportController : ApiController
    {
        /// <summary>
        /// Created once per controller instance in the constructor and shared by the siswa,
        /// pengajar and jadwal-kelas actions.
        /// </summary>
        private readonly ImportService importService;
        private readonly CacheService cacheService;

        public ImportController()
        {
            cacheService = new CacheService();
            importService = new ImportService();
        }

        [HttpPost]
        [Route("~/api/import/siswa")]
        public async Task<IHttpActionResult> ImportSiswa()
        {
            var resp = new ApiResponse<string>();

            if (!Request.Content.IsMimeMultipartContent())
            {
                // Thrown rather than returned, so the caller gets a bare 415 without an
                // ApiResponse body.
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            else
            {
                resp = await importService.ImportSiswa(CustomAuthorize.GetCurrentUser(ActionContext));
            }

            // The HTTP status here is always 200, so whatever outcome the service reports travels
            // only inside resp.
            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("~/api/import/siswa-v2")]
        public async Task<IHttpActionResult> ImportSiswaV2()
        {
            var resp = new ApiResponse<string>();

            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            else
            {
                // The v2 import uses its own ImportSiswaService, built fresh on each request
                // instead of the shared importService field.
                ImportSiswaService service = new ImportSiswaService();
                resp = await service.ImportSiswaV2(CustomAuthorize.GetCurrentUser(ActionContext));
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("~/api/import/pengajar")]
        public async Task<IHttpActionResult> ImportPengajar()
        {
            var resp = new ApiResponse<string>();

            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            else
            {
                resp = await importService.ImportPengajar(CustomAuthorize.GetCurrentUser(ActionContext));
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("~/api/import/jadwal-kelas")]
        public async Task<IHttpActionResult> ImportJadwalKelas()
        {
            var resp = new ApiResponse<string>();

            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            else
            {
                resp = await importService.ImportJadwalKelas(CustomAuthorize.GetCurrentUser(ActionContext));
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
