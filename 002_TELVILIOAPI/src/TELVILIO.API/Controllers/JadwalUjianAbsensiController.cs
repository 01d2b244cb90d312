/*
 * Web API actions for exam-schedule attendance records: a paged list with filters, lookups by id
 * or by schedule, resets of answers and timing, fraud flags, and a list and bulk update of
 * suspected cheating. Each action reads the caller from
 * CustomAuthorize.GetCurrentUser(ActionContext) and hands the work to one of two managers held by
 * the controller. Results are wrapped in an ApiResponse and sent through IDEActionResult. Some
 * actions check the caller's RoleCode and return 403 with an empty body. A failed reset keeps HTTP
 * 200 but sets StatusCode 1001 in the body, so clients must read the body's StatusCode.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Threading.Tasks;
using System.Net;
using TELVILIO.Common.Http;

namespace TELVILIO.API.Controllers

{
    /// <summary>
    /// Authentication is required for every action here, and role checks are done inside each
    /// action by comparing RoleCode strings.
    /// </summary>
    [Authorize]
    public class JadwalUjianAbsensiController : ApiController
    {
        /// <summary>
        /// Used for reads, fraud flags and suspected-cheating data on attendance records.
        /// </summary>
        readonly JadwalUjianAbsensiManager JadwalUjianAbsensiManager;
        /// <summary>
        /// Used for every reset action, which works on scores and answer data.
        /// </summary>
        readonly JadwalUjianNilaiManager JadwalUjianNilaiManager;

        /// <summary>
        /// Both managers are created here with new, so each controller instance gets its own pair.
        /// </summary>
        public JadwalUjianAbsensiController()
        {
            JadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            JadwalUjianNilaiManager = new JadwalUjianNilaiManager();
        }

        /// <summary>
        /// Shared body of the GET and POST list actions, so both give the same result for the same
        /// ApiRequestList. The predicate is built in three And-joined layers: a base condition, a
        /// role limit, then the client's filters. For example, a caller with role "P" and
        /// PengajarID 7 who sends one filter gets only rows with ID &gt; 0, PengajarID == 7, and
        /// that filter true.
        /// </summary>
        private async Task<IHttpActionResult> GetJadwalUjianAbsensi(ApiRequestList value)
        {
            var apiResponse = new ApiResponse<ApiResponseList<JadwalUjianAbsensiDTO>>();
            // The seed condition gives the later And calls a predicate to extend, and it leaves
            // out rows whose ID is not positive.
            Expression<Func<JadwalUjianAbsensiDTO, bool>> where = c => c.JadwalUjianAbsensiID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Role "P" is limited to its own PengajarID and role "C" to its own CabangID. Every
            // other role code gets no extra limit here.
            if (currentUser.RoleCode == "P")
            {
                where = where.And(x => x.PengajarID == currentUser.PengajarID);
            }
            else if (currentUser.RoleCode == "C")
            {
                where = where.And(x => x.CabangID == currentUser.CabangID);
            }

            // value must not be null, because Filters is read from it here. A null result means
            // there is no filter to apply, and the predicate is left as it is.
            var predicte = value.Filters.ToExpression<JadwalUjianAbsensiDTO>();
            if (predicte != null)
            {
                where = where.And(predicte);
            }

            // These two counts are filled through out parameters inside the lambda below and read
            // only after the await, when the manager call has finished.
            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            // Task.Run moves the synchronous manager call onto a thread-pool thread so this action
            // can await it.
            var app = await Task.Run(() =>
            {
                // The sort string is the column and direction joined by a space, for example
                // SortCol "Nama" and SortDir "desc" give "Nama desc". Skip and PageSize choose the
                // page.
                return JadwalUjianAbsensiManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            var q = app;

            apiResponse.StatusCode = (int)HttpStatusCode.OK;
            apiResponse.Message = "Success";
            // PageIndex and PageSize are copied back from the request. TotalRecords and
            // TotalRecordsFiltered come from the manager's out parameters.
            apiResponse.Data = new ApiResponseList<JadwalUjianAbsensiDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<JadwalUjianAbsensiDTO>>>(Request, apiResponse, HttpStatusCode.OK);
        }

        /// <summary>
        /// Paging, sort and filters are read from the query string. This action has no Route
        /// attribute, so it is reached through convention-based routing.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalUjianAbsensiDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var q = await GetJadwalUjianAbsensi(value);
            return q;
        }

        /// <summary>
        /// POST twin of Get, for requests whose filters travel in the body.
        /// </summary>
        [Route("api/JadwalUjianAbsensi/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianAbsensiDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            var q = await GetJadwalUjianAbsensi(value);
            return q;
        }

        /// <summary>
        /// The "~" turns off any route prefix, so this template is the full path.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalUjianAbsensiDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var apiResponse = new ApiResponse<JadwalUjianAbsensiDTO>();

            // Only 0 is rejected as a bad request. Negative ids are passed on to the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var app = await Task.Run(() =>
            {
                // The caller's MemberID is passed along with the id.
                return JadwalUjianAbsensiManager.GetById(id, currentUser.MemberID);
            });

            var q = app;

            apiResponse.StatusCode = (int)HttpStatusCode.OK;
            apiResponse.Message = "Success";
            apiResponse.Data = q;

            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, apiResponse, HttpStatusCode.OK);
        }

        /// <summary>
        /// Looks up the attendance record for one schedule id and the calling user's SiswaID.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/byJadwalId/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalUjianAbsensiDTO>))]
        public async Task<IHttpActionResult> GetByJadwalId(long id)
        {
            var response = new ApiResponse<JadwalUjianAbsensiDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // This is called synchronously with no Task.Run. A caller with no SiswaID is sent as 0
            // through GetValueOrDefault.
            var q = JadwalUjianAbsensiManager.GetBySiswa(id, currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);

            response.StatusCode = (int)HttpStatusCode.OK;
            response.Message = "Success";
            response.Data = q;

            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Any role except "S" may reset. The true argument sits in the same position that
        /// ResetAbsensi fills from request.DeleteKantong.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/reset/{absenId}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetTryout(int absenId)
        {
            var response = new ApiResponse<string>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            if (currentUser.RoleCode == "S")
            {
                // The 403 reply carries an ApiResponse with none of its fields set.
                return new IDEActionResult<ApiResponse<string>>(Request, response, HttpStatusCode.Forbidden);
            }
            var q = JadwalUjianNilaiManager.ResetNilai(absenId, true);
            if (q)
            {
                response.StatusCode = (int)HttpStatusCode.OK;
            }
            else
            {
                // 1001 is a code for the body only; the HTTP status stays 200 below.
                response.StatusCode = 1001;
                response.Message = "Data pengerjaan gagal direset !!!";
            }


            return new IDEActionResult<ApiResponse<string>>(Request, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same reset as ResetTryout, but with false in the DeleteKantong position.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/reset-waktu/{absenId}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetPengerjaanSiswa(int absenId)
        {
            var response = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            if (currentUser.RoleCode == "S")
            {
                return new IDEActionResult<ApiResponse<string>>(Request, response, HttpStatusCode.Forbidden);
            }
            var q = JadwalUjianNilaiManager.ResetNilai(absenId, false);
            if (q)
            {
                response.StatusCode = (int)HttpStatusCode.OK;
            }
            else
            {
                response.StatusCode = 1001;
                response.Message = "Data pengerjaan gagal direset !!!";
            }

            return new IDEActionResult<ApiResponse<string>>(Request, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// This action has no role check. The request and the current user go to ResetWaktu, and
        /// only its bool result is used here.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/reset-waktu")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetPengerjaan([FromBody] ResetNilaiRequest request)
        {
            var response = new ApiResponse<string>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var q = JadwalUjianNilaiManager.ResetWaktu(request, currentUser);
            if (q)
            {
                response.StatusCode = (int)HttpStatusCode.OK;
            }
            else
            {
                response.StatusCode = 1001;
                response.Message = "Data pengerjaan gagal direset !!!";
            }


            return new IDEActionResult<ApiResponse<string>>(Request, response, HttpStatusCode.OK);
        }

        [Route("~/api/JadwalUjianAbsensi/reset-absensi")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetAbsensi([FromBody] ResetNilaiRequest request)
        {
            var response = new ApiResponse<string>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            if (currentUser.RoleCode == "S")
            {
                return new IDEActionResult<ApiResponse<string>>(Request, response, HttpStatusCode.Forbidden);
            }
            // A missing DeleteKantong is sent as false.
            var q = JadwalUjianNilaiManager.ResetNilai(request.JadwalUjianAbsensiID, request.DeleteKantong.GetValueOrDefault());
            if (q)
            {
                response.StatusCode = (int)HttpStatusCode.OK;
            }
            else
            {
                response.StatusCode = 1001;
                response.Message = "Data pengerjaan gagal direset !!!";
            }


            return new IDEActionResult<ApiResponse<string>>(Request, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Only role "A" may call this. The manager call returns no result here, so the success
        /// message is set whenever the call does not throw.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/reset-waktu-by-jadwalujianid")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetWaktuByJadwalUjianId([FromBody] JadwalUjianDTO request)
        {
            var resp = new ApiResponse<string>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);


            if (currentUser.RoleCode != "A")
            {
                return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.Forbidden);
            }

            await JadwalUjianNilaiManager.ResetWaktuByJadwalUjianId(request.JadwalUjianID, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Data berhasil direset.";

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same gate and reply as ResetWaktuByJadwalUjianId, but it calls the manager's total reset
        /// for the schedule.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/reset-total-by-jadwalujianid")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetTotalByJadwalUjianId([FromBody] JadwalUjianDTO request)
        {
            var resp = new ApiResponse<string>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);


            if (currentUser.RoleCode != "A")
            {
                return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.Forbidden);
            }

            await JadwalUjianNilaiManager.ResetTotalByJadwalUjianId(request.JadwalUjianID, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Data berhasil direset.";

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Unlike the reset actions, this one accepts only role "S", so a user with that role flags
        /// an attendance record with their own session.
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/fraud/{id}")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> Fraud(int id)
        {
            var resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            if (currentUser.RoleCode != "S")
            {
                return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.Forbidden);
            }

            await JadwalUjianAbsensiManager.Fraud(id, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Clearing a fraud flag is allowed only for role "A".
        /// </summary>
        [Route("~/api/JadwalUjianAbsensi/reset-fraud/{id}")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetFraud(int id)
        {
            var resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            if (currentUser.RoleCode != "A")
            {
                return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.Forbidden);
            }

            await JadwalUjianAbsensiManager.ResetFraud(id, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// This action has no role check. Paging, filters and totals are handled by the manager
        /// from the request and the caller's MemberID.
        /// </summary>
        [Route("~/api/jadwalujianabsensi/suspect-kecurangan")]
        [HttpGet]
        [ResponseType(typeof(ApiResponseList<SuspectKecuranganDTO>))]
        public async Task<IHttpActionResult> GetSuspectKecurangan([FromUri] ApiRequestList request)
        {
            var resp = new ApiResponse<ApiResponseList<SuspectKecuranganDTO>>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await JadwalUjianAbsensiManager.GetSuspectKecuranganPagedAsync(request, currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;

            return new IDEActionResult<ApiResponse<ApiResponseList<SuspectKecuranganDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/jadwalujianabsensi/suspect-kecurangan/bulk")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> BulkUpdateSuspectKecurangan([FromBody] SuspectKecuranganBulkUpdateDTO request)
        {
            // Rejects a missing body or a missing JadwalUjianID before any manager call.
            if (request == null || request.JadwalUjianID == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The manager builds the whole ApiResponse, including its status and message. This
            // action always sends it with HTTP 200.
            var resp = await JadwalUjianAbsensiManager.BulkUpdateSuspectKecuranganAsync(request, currentUser);

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
