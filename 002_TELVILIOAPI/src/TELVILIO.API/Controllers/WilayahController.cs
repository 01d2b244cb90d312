/*
 * Serves wilayah records over HTTP by handing every query and write to one WilayahManager, then
 * wrapping the result in an ApiResponse envelope returned through IDEActionResult. Both list
 * endpoints, one reading the query string and one reading a POST body, share a private paging
 * helper, so they return the same ApiResponseList shape. Lookup endpoints check their key, throw
 * ApiException on bad input, and return whatever the manager gives back. Create and update run
 * inside a TransactionScope and throw when no row is reported. Update and delete first look the
 * record up and answer 404 when it is missing.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;

namespace TELVILIO.API.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller unless it is marked AllowAnonymous. In this class
    /// every read is anonymous, while Post, Put and Delete need authentication.
    /// </summary>
    [Authorize]
    public class WilayahController : ApiController
    {
        /// <summary>
        /// Set only by the parameterless constructor, so each controller instance owns its own
        /// manager.
        /// </summary>
        private readonly WilayahManager wilayahManager;

        public WilayahController()
        {
            wilayahManager = new WilayahManager();
        }

        /// <summary>
        /// Contains no await, so the task it returns has already completed by the time the caller
        /// awaits it.
        /// </summary>
        private async Task<IHttpActionResult> GetWilayah(ApiRequestList value)
        {
            var response = new ApiResponse<ApiResponseList<WilayahDTO>>();
            // Lets through only records whose WilayahID is positive. The manager applies keyword
            // filtering on top of this predicate.
            Expression<Func<WilayahDTO, bool>> predicate = w => w.WilayahID > 0;

            int totalRecord = 0;
            int totalRecordFiltered = 0;

            // The sort clause is SortCol and SortDir joined by a space, so "Nama" and "asc" become
            // "Nama asc". Both totals come back through the out parameters.
            var resultList = wilayahManager.GetByKeyword(predicate, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, out totalRecord, out totalRecordFiltered);
            response.StatusCode = 200;
            response.Message = "Success";
            // The manager is given Skip, not PageIndex, and PageIndex is only echoed back from the
            // request, so the caller must keep the two consistent.
            response.Data = new ApiResponseList<WilayahDTO>()
            {
                Records = resultList,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecord,       //all data pada database
                TotalRecordsFiltered = totalRecordFiltered    //all data yg sdh di lakukan seach  
            };

            // The 200 status appears both in the envelope and as the HTTP status.
            return new IDEActionResult<ApiResponse<ApiResponseList<WilayahDTO>>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// FromUri binds the paging fields from the query string.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ApiResponseList<WilayahDTO>>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> Get([FromUri]ApiRequestList value)
        {
            var result = await GetWilayah(value);
            return result;
        }

        /// <summary>
        /// Same result as Get, but the paging fields are bound from the request body on an explicit
        /// route.
        /// </summary>
        [HttpPost]
        [Route("api/wilayah/get")]
        [ResponseType(typeof(ApiResponse<ApiResponseList<WilayahDTO>>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody]ApiRequestList value)
        {
            var result = await GetWilayah(value);
            return result;
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetById(int id)
        {
            var response = new ApiResponse<WilayahDTO>();
            // Only zero is rejected, so negative ids reach the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            // Unlike Put and Delete, there is no null check here, so a missing record is returned
            // as Data with status 200.
            var detail = wilayahManager.GetById(id);
            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = detail;

            return new IDEActionResult<ApiResponse<WilayahDTO>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("api/wilayah/getbykode/{kode}")]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetByKode(string kode)
        {
            var response = new ApiResponse<WilayahDTO>();
            // Null and empty strings are rejected, but whitespace-only codes are passed on.
            if (string.IsNullOrEmpty(kode))
            {
                throw new ApiException("Bad Request - Kode is required");
            }

            var detail = wilayahManager.GetByKode(kode);
            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = detail;

            return new IDEActionResult<ApiResponse<WilayahDTO>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("api/wilayah/getbyjenis/{jenis}")]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetByJenis(byte jenis)
        {
            var response = new ApiResponse<System.Collections.Generic.List<WilayahDTO>>();
            // Accepts 1 through 4 inclusive, so a jenis of 0 or 5 throws before the manager is
            // called.
            if (jenis < 1 || jenis > 4)
            {
                throw new ApiException("Bad Request - Jenis must be between 1-4");
            }

            var result = wilayahManager.GetByJenis(jenis);
            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = result;

            return new IDEActionResult<ApiResponse<System.Collections.Generic.List<WilayahDTO>>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("api/wilayah/provinsi")]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetProvinsi()
        {
            var response = new ApiResponse<System.Collections.Generic.List<WilayahDTO>>();
            // Takes no input and does no validation, so this is the top-level entry point of the
            // drill-down chain.
            var result = wilayahManager.GetProvinsi();
            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = result;

            return new IDEActionResult<ApiResponse<System.Collections.Generic.List<WilayahDTO>>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("api/wilayah/kabupaten/{kodeProvinsi}")]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetKabupatenByProvinsi(string kodeProvinsi)
        {
            var response = new ApiResponse<System.Collections.Generic.List<WilayahDTO>>();
            // Each level below the top takes its parent's code: a provinsi code gives kabupaten,
            // then a kabupaten code gives kecamatan, then a kecamatan code gives desa.
            if (string.IsNullOrEmpty(kodeProvinsi))
            {
                throw new ApiException("Bad Request - KodeProvinsi is required");
            }

            var result = wilayahManager.GetKabupatenByProvinsi(kodeProvinsi);
            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = result;

            return new IDEActionResult<ApiResponse<System.Collections.Generic.List<WilayahDTO>>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("api/wilayah/kecamatan/{kodeKabupaten}")]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetKecamatanByKabupaten(string kodeKabupaten)
        {
            var response = new ApiResponse<System.Collections.Generic.List<WilayahDTO>>();
            // Same null-or-empty check as the other drill-down endpoints. Whitespace-only codes
            // pass.
            if (string.IsNullOrEmpty(kodeKabupaten))
            {
                throw new ApiException("Bad Request - KodeKabupaten is required");
            }

            var result = wilayahManager.GetKecamatanByKabupaten(kodeKabupaten);
            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = result;

            return new IDEActionResult<ApiResponse<System.Collections.Generic.List<WilayahDTO>>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [Route("api/wilayah/desa/{kodeKecamatan}")]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetDesaByKecamatan(string kodeKecamatan)
        {
            var response = new ApiResponse<System.Collections.Generic.List<WilayahDTO>>();
            // This is the last level of the drill-down. It is validated the same way as the levels
            // above it.
            if (string.IsNullOrEmpty(kodeKecamatan))
            {
                throw new ApiException("Bad Request - KodeKecamatan is required");
            }

            var result = wilayahManager.GetDesaByKecamatan(kodeKecamatan);
            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = result;

            return new IDEActionResult<ApiResponse<System.Collections.Generic.List<WilayahDTO>>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpPost]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        public async Task<IHttpActionResult> Post([FromBody]WilayahDTO value)
        {
            var response = new ApiResponse<WilayahDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // Enabled async flow keeps the ambient transaction attached across awaits. If the
            // scope is disposed without Complete, any work enlisted in it is rolled back.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                var resultNewWilayahId = wilayahManager.Create(value);
                // A returned id below 1 counts as failure. Throwing here skips Complete, so the
                // create is rolled back.
                if (resultNewWilayahId < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            // No Data is set, so the caller does not receive the new id.
            response.StatusCode = 200;
            response.Message = "Success";

            return new IDEActionResult<ApiResponse<WilayahDTO>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        public async Task<IHttpActionResult> Put(int id, [FromBody]WilayahDTO value)
        {
            var response = new ApiResponse<WilayahDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // This existence check runs before, and outside, the transaction below.
            var detail = wilayahManager.GetById(id);
            if (detail == null)
            {
                response.StatusCode = 404;
                response.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<WilayahDTO>>(Request, response, System.Net.HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The route id overwrites any WilayahID in the body, so the body cannot point the
                // update at a different record.
                value.WilayahID = id;
                var resultWilayah = wilayahManager.Update(value);
                // A result below 1 means nothing was updated. The throw skips Complete, so the
                // transaction rolls back.
                if (resultWilayah < 1)
                {
                    throw new ApiException("No row affected");
                }

                scope.Complete();
            }

            response.StatusCode = 200;
            response.Message = "Success";

            return new IDEActionResult<ApiResponse<WilayahDTO>>(Request, response, System.Net.HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<WilayahDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            var response = new ApiResponse<WilayahDTO>();
            // Looking the record up first lets a missing id get a 404 instead of reaching the
            // affected-row check.
            var detail = wilayahManager.GetById(id);
            if (detail == null)
            {
                response.StatusCode = 404;
                response.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<WilayahDTO>>(Request, response, System.Net.HttpStatusCode.NotFound);
            }

            // Unlike Post and Put, this call runs without a TransactionScope.
            var resultWilayah = wilayahManager.Delete(id);
            if (resultWilayah < 1)
            {
                // Reached when the record existed at lookup time but the manager reports no row
                // deleted.
                throw new ApiException("No wilayah row affected");
            }

            response.StatusCode = 200;
            response.Message = "Success";

            return new IDEActionResult<ApiResponse<WilayahDTO>>(Request, response, System.Net.HttpStatusCode.OK);
        }
    }
}
