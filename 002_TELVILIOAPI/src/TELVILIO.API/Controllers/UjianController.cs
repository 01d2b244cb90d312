/*
 * Serves the exam ("ujian") HTTP endpoints: loading an exam with the caller's saved answers,
 * discussion views, answer lists, starting and finishing an attendance, posting answers,
 * triggering score generation and reading scores. Each action reads the caller through
 * CustomAuthorize.GetCurrentUser, delegates the work to a manager, service or helper, and wraps
 * the result in an ApiResponse with StatusCode 200 and "Success". Exam content comes through
 * GetUjianDTO, which picks Redis, then the in-process cache, then the database, based on two app
 * settings. Answer storage calls get the separate TELVILIOKantongConn connection string. Student
 * role "S" is often narrowed to the caller's own records, while roles "A" and "P" may name another
 * user.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller, because each reads
    /// CustomAuthorize.GetCurrentUser and uses its MemberID, UserID or SiswaID to scope data.
    /// </summary>
    [Authorize]
    public class UjianController : ApiController
    {
        /// <summary>
        /// Holds no state; every manager and service is created anew inside each action, so nothing
        /// is shared between requests.
        /// </summary>
        public UjianController()
        {
        }

        /// <summary>
        /// Returns an exam by its schedule id, with the caller's stored answers merged into the
        /// questions.
        /// </summary>
        [Route("~/api/ujian/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetById(int id)
        {
            var resp = new ApiResponse<UjianDTO>();
            // An id of 0 is rejected before any lookup; a missing or non-numeric route segment
            // cannot bind to int, so 0 is the only id refused here.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The exam comes from Redis, the cache or the database depending on configuration; see
            // GetUjianDTO.
            var data = await GetUjianDTO(id, currentUser.MemberID);

            var modelToView = (UjianDTO)data;
            var manager = new UjianManager();
            var connStringTelvilioKantong = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            // PutJawabanToSoal receives the exam, the caller and the answer-store connection
            // string, and its result replaces the exam as the response data.
            resp.Data = await manager.PutJawabanToSoal(modelToView, currentUser, connStringTelvilioKantong);
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<UjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Here the route id is an attendance (absensi) id rather than a schedule id; it is first
        /// resolved to its schedule.
        /// </summary>
        [Route("~/api/ujian/byabsensi/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetUjianByAbsensiId(int id)
        {
            var resp = new ApiResponse<UjianDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var absensiManager = new JadwalUjianAbsensiManager();

            ///check apakah ada id yang diabsensi
            var jadwalUjianId = absensiManager.GetJadwalUjianId(id, currentUser.MemberID);
            // GetJadwalUjianId returns 0 when the attendance is not found for the caller's member,
            // and that case is refused as a bad request.
            if (jadwalUjianId == 0)
            {
                throw new ApiException("Bad Request");
            }

            var data = await GetUjianDTO(jadwalUjianId, currentUser.MemberID);

            var modelToView = (UjianDTO)data;
            var manager = new UjianManager();
            var connStringTelvilioKantong = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            // Unlike GetById, the attendance id is also passed so the answers merged into the
            // questions can be tied to that attendance.
            resp.Data = await manager.PutJawabanToSoal(modelToView, currentUser, connStringTelvilioKantong, id);
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<UjianDTO>>(Request, resp, HttpStatusCode.OK);
        }
        /// <summary>
        /// Returns the discussion view of an exam schedule; students must be on that schedule,
        /// while other roles skip the check.
        /// </summary>
        [Route("~/api/ujian/pembahasan/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetPembahasanById(int id)
        {
            var resp = new ApiResponse<UjianDTO>();
            var data = new UjianDTO();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var jadwalManager = new JadwalUjianAbsensiManager();
            // The rejection needs both conditions: AnyJadwalUjian false and role "S". For example,
            // role "A" with no matching schedule still passes through.
            if (!jadwalManager.AnyJadwalUjian(id, currentUser.UserID, currentUser.MemberID) && currentUser.RoleCode == "S")
            {
                throw new ApiException("Bad Request");
            }

            // Convert.ToBoolean gives false for a missing setting and throws FormatException for
            // text other than "true" or "false" (any case).
            bool isUsingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            bool isUsingCache = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);

            // Redis takes precedence; the in-process cache is used only when Redis is off, and the
            // database only when both are off.
            if (isUsingRedis)
            {
                var redisService = new RedisService();
                data = await redisService.GetCachePembahasan(id, currentUser.MemberID);
            }
            else if (isUsingCache)
            {
                var cacheService = new CacheService();
                data = await cacheService.GetCachePembahasan(id, currentUser.MemberID);
            }
            else
            {
                var manager = new UjianManager();
                // The database path calls GetByJadwalId with both flags true, while GetUjianDTO
                // passes true and false; the last flag is what separates the discussion load from
                // the plain exam load.
                data = manager.GetByJadwalId(id, currentUser.MemberID, true, true);
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<UjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same discussion load as GetPembahasanById, plus an optional attendance id in the query
        /// string that lets the caller's attendance be mapped onto the result.
        /// </summary>
        [Route("~/api/ujian/pembahasan/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetPembahasan2ById(int id, [FromUri] int? jadwalUjianAbsensiId)
        {
            var resp = new ApiResponse<UjianDTO>();
            var data = new UjianDTO();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var jadwalManager = new JadwalUjianAbsensiManager();
            if (!jadwalManager.AnyJadwalUjian(id, currentUser.UserID, currentUser.MemberID) && currentUser.RoleCode == "S")
            {
                throw new ApiException("Bad Request");
            }

            bool isUsingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            bool isUsingCache = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);

            if (isUsingRedis)
            {
                var redisService = new RedisService();
                data = await redisService.GetCachePembahasan(id, currentUser.MemberID);
            }
            else if (isUsingCache)
            {
                var cacheService = new CacheService();
                data = await cacheService.GetCachePembahasan(id, currentUser.MemberID);
            }
            else
            {
                var manager = new UjianManager();
                data = manager.GetByJadwalId(id, currentUser.MemberID, true, true);
            }

            // A null jadwalUjianAbsensiId makes this lifted comparison false, so the mapping step
            // is skipped for a missing value as well as for 0 or negatives.
            if (jadwalUjianAbsensiId > 0)
            {
                var absensi = jadwalManager.GetById(jadwalUjianAbsensiId ?? 0, currentUser.MemberID);

                // When the attendance is not found for the member, the discussion is returned as
                // loaded, without any mapping.
                if (absensi != null)
                {
                    var manager = new UjianManager();
                    // MapPembahasan receives the loaded data and the attendance; the same data
                    // object is then sent back as the response.
                    manager.MapPembahasan(data, absensi, currentUser);
                }
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<UjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns stored answers for an exam schedule; which user's answers are read depends on
        /// the caller's role.
        /// </summary>
        [Route("~/api/ujian/jawaban")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<UjianJawbanResDTO>>))]
        public async Task<IHttpActionResult> GetJawabanByUserID([FromBody] UjianJawbanReqDTO value)
        {
            var resp = new ApiResponse<List<UjianJawbanResDTO>>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var rslt = new List<UjianJawbanResDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // A missing JadwalUjianID in the body becomes 0 via GetValueOrDefault, and that 0 is
            // passed on to the exam lookup.
            var ujianDTO = await GetUjianDTO(value.JadwalUjianID.GetValueOrDefault(), currentUser.MemberID);
            var mngr = new UjianManager();
            var connStringTelvilioKantong = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            // The question list is derived from the loaded exam and passed to the answer lookup
            // along with the ids.
            var soals = mngr.GetDataSoal(ujianDTO);

            // Students read only their own answers, tied to their own attendance for this
            // schedule; the body's UserID is not used on this path.
            if (currentUser.RoleCode == "S")
            {
                var jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
                var absensi = jadwalUjianAbsensiManager.GetBySiswa(value.JadwalUjianID.GetValueOrDefault(), currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);

                rslt = await mngr.GetJawabanByUserID(currentUser.UserID,
                    value.JadwalUjianID,
                    value.PaketID,
                    absensi.JadwalUjianAbsensiID,
                    soals,
                    connStringTelvilioKantong);
            }
            else if (currentUser.RoleCode == "A" || currentUser.RoleCode == "P")
            {
                // Roles "A" and "P" read the user named in the body, with no attendance filter.
                // Any other role matches neither branch and gets the empty list created above.
                rslt = await mngr.GetJawabanByUserID(value.UserID,
                    value.JadwalUjianID,
                    value.PaketID,
                    null,
                    soals,
                    connStringTelvilioKantong);
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<List<UjianJawbanResDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Like GetJawabanByUserID, but the attendance id comes straight from the body for every
        /// role.
        /// </summary>
        [Route("~/api/ujian/jawaban-by-absensi")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<UjianJawbanResDTO>>))]
        public async Task<IHttpActionResult> GetJawabanByAbsensi([FromBody] UjianJawbanReqDTO value)
        {
            var resp = new ApiResponse<List<UjianJawbanResDTO>>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var rslt = new List<UjianJawbanResDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var ujianDTO = await GetUjianDTO(value.JadwalUjianID.GetValueOrDefault(), currentUser.MemberID);
            var mngr = new UjianManager();
            var connStringTelvilioKantong = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var soals = mngr.GetDataSoal(ujianDTO);

            // For roles "A" or "P" the body's UserID is used, and the caller's own UserID is the
            // fallback when that is null. Every other role always reads its own UserID. For
            // example, role "P" with no UserID in the body reads the caller's own answers.
            rslt = await mngr.GetJawabanByUserID(((currentUser.RoleCode == "A" || currentUser.RoleCode == "P") ? value.UserID : null) ?? currentUser.UserID,
                    value.JadwalUjianID,
                    value.PaketID,
                    value.JadwalUjianAbsensiID,
                    soals,
                    connStringTelvilioKantong);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<List<UjianJawbanResDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Shared body of the start and finish endpoints. tipe 1 starts an attendance; any other
        /// value finishes it by generating the score and then recording completion.
        /// </summary>
        private async Task<IHttpActionResult> PostUjianAbsensi(JadwalUjianAbsensiDTO value, int tipe)
        {
            var resp = new ApiResponse<JadwalUjianAbsensiDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // local var
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var _manager = new UjianManager();
            // The audit and member fields are always overwritten from the authenticated caller, so
            // values sent in the body for them are ignored.
            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            // check if valid params : Tipe 
            if (tipe == 1)
            {
                // PostMulai returns the new attendance id; a value below 1 is treated as nothing
                // written and raised as an error.
                var result = _manager.PostMulai(value);

                if (result < 1)
                {
                    throw new ApiException("No row affected");
                }
                resp.Data = new JadwalUjianAbsensiDTO
                {
                    JadwalUjianAbsensiID = result
                };
            }
            else
            {
                /// V2
                var result = await _manager.GenerateNilaiUjianV2(value.JadwalUjianID, value.JadwalUjianAbsensiID, currentUser);

                // GenerateNilaiUjianV2 signals outcomes by code: 100 means the exam already has a
                // score, and 200 means the score calculation failed and may be retried.
                if (result == 100)
                {
                    throw new ApiException("Ujian ini sudah mempunyai nilai");
                }
                if (result == 200)
                {
                    throw new ApiException("Proses perhitungan nilai gagal, silahkan coba kembali");
                }
                // Completion is recorded only after scoring returned a code other than 100 or 200,
                // so a refused or failed calculation leaves the attendance unfinished.
                value.Tipe = 1;
                _manager.PostSelesai(value);
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            // Only the start path fills resp.Data, with the new id; the finish path returns a
            // response with no data.
            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Finishes many attendances in one call; the work is done by UjianHelper.PostSelesaiBulk,
        /// whose result becomes the response data.
        /// </summary>
        [Route("~/api/ujian/selesai-bulk")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<JadwalUjianAbsensiDTO>>))]
        public async Task<IHttpActionResult> PostSelesaiBulk([FromBody] JadwalUjianAbsensiDTO value)
        {
            var resp = new ApiResponse<JadwalUjianAbsensiDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // local var
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var helper = new UjianHelper();

            resp.Data = await helper.PostSelesaiBulk(value, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same contract as PostSelesaiBulk, delegating to UjianHelper.PostSelesaiBulkHangfire
        /// instead.
        /// </summary>
        [Route("~/api/ujian/selesai-bulk-hangfire")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<JadwalUjianAbsensiDTO>>))]
        public async Task<IHttpActionResult> PostSelesaiBulkHangfire([FromBody] JadwalUjianAbsensiDTO value)
        {
            var resp = new ApiResponse<JadwalUjianAbsensiDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // local var
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var helper = new UjianHelper();

            resp.Data = await helper.PostSelesaiBulkHangfire(value, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Finishes an attendance via PostUjianAbsensi with tipe 2. The call is started on the
        /// thread pool, and Task.Run unwraps the inner task, so this awaits its completion.
        /// </summary>
        [Route("~/api/ujian/selesai")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<JadwalUjianAbsensiDTO>>))]
        public async Task<IHttpActionResult> PostSelesai([FromBody] JadwalUjianAbsensiDTO value)
        {
            return await Task.Run(() =>
            {
                return PostUjianAbsensi(value, 2);
            });
        }

        /// <summary>
        /// Starts an attendance via PostUjianAbsensi with tipe 1 and returns the new attendance id.
        /// </summary>
        [Route("~/api/ujian/mulai")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<JadwalUjianAbsensiDTO>>))]
        public async Task<IHttpActionResult> PostMulai([FromBody] JadwalUjianAbsensiDTO value)
        {
            return await PostUjianAbsensi(value, 1);
        }

        /// <summary>
        /// Returns an attendance record, looked up together with the caller's UserID.
        /// </summary>
        [Route("~/api/ujian/absen/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalUjianAbsensiDTO>))]
        public async Task<IHttpActionResult> GetAbsenById(long id)
        {
            var resp = new ApiResponse<JadwalUjianAbsensiDTO>();
            var data = new JadwalUjianAbsensiDTO();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var mngr = new UjianManager();

            data = mngr.GetAbsenById(id, currentUser.UserID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// The id is not in the route template, so Web API binds it from the query string, for
        /// example ?id=5.
        /// </summary>
        [Route("~/api/ujian/absen")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<CabangDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] JadwalUjianAbsensiDTO value)
        {
            var resp = new ApiResponse<CabangDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The caller's identity overwrites UpdatedBy and MemberID before the update, so these
            // cannot be set from the body.
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;

            var _manager = new UjianManager();
            var affected = await Task.Run(() =>
            {
                return _manager.UpdateJamAbsen(id, value);
            });

            // An update that touches no rows is reported as an error instead of success.
            if (affected < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<CabangDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Moves an attendance to another subject, with the id taken from the query string and no
        /// target subject given (null).
        /// </summary>
        [Route("~/api/ujian/pindahpelajaran")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<CabangDTO>))]
        public async Task<IHttpActionResult> PindahPelajaran(long id)
        {
            // api/ujian/pindahpelajaran?id
            var resp = new ApiResponse<JadwalUjianAbsensiDTO>();
            UjianManager mngr = new UjianManager();
            // Validation runs before the caller is read, and a false result is refused as a bad
            // request.
            var isValid = mngr.ValidatePindahPelajaran(id, null);
            if (!isValid)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // A null result means the move wrote nothing and is reported as an error.
            var data = await mngr.PindahPelajaran(id, null, currentUser);

            if (data == null)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;

            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same subject move as the PUT form, but the attendance id and the target subject position
        /// (PelajaranKe) come from the body.
        /// </summary>
        [Route("~/api/ujian/pindahpelajaran")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<CabangDTO>))]
        public async Task<IHttpActionResult> PindahPelajaranPost([FromBody] PindahPelajaranDTO req)
        {
            var resp = new ApiResponse<JadwalUjianAbsensiDTO>();
            var _mngr = new UjianManager();
            var isValid = _mngr.ValidatePindahPelajaran(req.JadwalUjianAbsensiID, req.PelajaranKe);
            if (!isValid)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await _mngr.PindahPelajaran(req.JadwalUjianAbsensiID, req.PelajaranKe, currentUser);

            if (data == null)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;

            return new IDEActionResult<ApiResponse<JadwalUjianAbsensiDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Stores one answer into the answer store. Every failure, including a null body, is caught
        /// and returned with HTTP 200 and StatusCode 500 in the body, so clients must check the
        /// body's status.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> PostJawaban([FromBody] KantongDTO value)
        {
            var resp = new ApiResponse<JadwalUjianDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            try
            {
                if (value == null)
                {
                    throw new ApiException("Bad Request");
                }
                var _manager = new UjianManager();
                var jadwalManager = new JadwalUjianAbsensiManager();

                // Convert.ToInt32 turns a missing TimeOutInsertKantong setting into 0.
                var timeOutInsertKantong = Convert.ToInt32(ConfigurationManager.AppSettings["TimeOutInsertKantong"]);
                var connStringTelvilioKantong = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

                /// check versi! ON-OFF
                var useFireForgetInsertKantong = Convert.ToBoolean(ConfigurationManager.AppSettings["UseFireForgetInsertKantong"]);

                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                // When the client sends no attendance id, the caller's latest attendance for this
                // schedule is looked up; a result of 0 or less leaves the field null.
                if (!value.JadwalUJianAbsensiID.HasValue)
                {
                    var absenId = jadwalManager.GetLastIdBySiswa(value.JadwalUjianID, currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);

                    if (absenId > 0)
                    {
                        value.JadwalUJianAbsensiID = absenId;
                    }
                }

                var redisService = new RedisService();
                // The question is fetched through RedisService directly, without consulting the
                // UsingRedis setting, and is passed to PostToKantong with the answer.
                var soalById = await redisService.GetSoalBySoalID(value.SoalID, currentUser.MemberID);

                await _manager.PostToKantong(value, timeOutInsertKantong, connStringTelvilioKantong, soalById); // default sync post

                resp.StatusCode = 200;
                resp.Message = "Success";
                return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                resp.StatusCode = 500;
                resp.Message = "Failed Posting Jawaban";
                // value?.SoalID is used because value can be null on this path, for example when
                // the null-body check above raised the exception being caught.
                Common.Handlers.LoggerHandler.Error($"PostJawaban : SiswaID ({currentUser.SiswaID}) SoalID ({value?.SoalID}) Gagal simpan karena {ex.Message} -> {ex.InnerException?.Message}");

                return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Stores an answer through PostToKantongAlwaysInsert, on the thread pool, with a zero
        /// score.
        /// </summary>
        [Route("~/api/ujian/jawaban/insert-always")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> PostJawabanAlwaysInsert([FromBody] KantongDTO value)
        {
            var resp = new ApiResponse<JadwalUjianDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Any score sent by the client is discarded; the answer is always stored with Nilai 0.
            value.Nilai = 0;
            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;

            var manager = new UjianManager();

            var result = await Task.Run(() =>
            {
                return manager.PostToKantongAlwaysInsert(value);
            });

            // A result below 1 is reported as no row written.
            if (result < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Generates scores for a schedule through GenerateService.GetNilai, using the schedule id
        /// and Jenis from the body plus the caller's member and user ids.
        /// </summary>
        [Route("~/api/ujian/generate/nilai")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GenerateNilai([FromBody] JadwalUjianDTO value)
        {
            var resp = new ApiResponse<JadwalUjianDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var genService = new GenerateService();
            await genService.GetNilai(value.JadwalUjianID, value.Jenis, currentUser.MemberID, currentUser.UserID);

            resp.StatusCode = 200;
            resp.Message = "Success Generate Nilai";

            return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Runs GenerateNilaiUjianV2 with paketId from the query string as its first argument and
        /// no attendance id. The returned status code is not inspected, so the response is success
        /// for any code.
        /// </summary>
        [Route("~/api/ujian/v2/generate/nilai")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GenerateNilaiV2([FromUri] int paketId)
        {
            var resp = new ApiResponse<JadwalUjianDTO>();
            if (paketId == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var mngr = new UjianManager();

            await mngr.GenerateNilaiUjianV2(paketId, null, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success Generate Nilai v2";

            return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same call as GenerateNilaiV2, with the query parameter named id, and the same unchecked
        /// return code.
        /// </summary>
        [Route("~/api/ujian/generate-nilai-siswa")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GenerateNilaiBySiswa([FromUri] int id)
        {
            var resp = new ApiResponse<JadwalUjianDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var mngr = new UjianManager();

            await mngr.GenerateNilaiUjianV2(id, null, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success Generate Nilai dari siswa";

            return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Scores a single attendance through GenerateNilaiUjian. No zero check is made, so an id
        /// of 0 is passed through unchanged.
        /// </summary>
        [Route("~/api/ujian/generate/nilai-per-siswa")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GenerateNilai([FromUri] int jadwalUjianAbsensiID)
        {
            var resp = new ApiResponse<JadwalUjianDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var mngr = new UjianManager();
            await mngr.GenerateNilaiUjian(jadwalUjianAbsensiID, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success Generate Nilai";

            return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Saves an essay grade for the answer identified by the query-string id. The manager
        /// receives the caller, and no null check is made on the body here.
        /// </summary>
        [Route("~/api/ujian/penilaian/esai")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<CabangDTO>))]
        public async Task<IHttpActionResult> PutPenilaianEsai(long id, [FromBody] KantongDTO value)
        {
            var resp = new ApiResponse<CabangDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var mngr = new UjianManager();
            var affected = await Task.Run(() =>
            {
                return mngr.PutPenilaianEsai(id, value, currentUser);
            });

            // A grading call that affects no rows is reported as an error.
            if (affected < 1)
            {
                throw new ApiException("No row affected");
            }
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<CabangDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns scores for a schedule for the calling student; schedules with Jenis 15 are
        /// summarised by GetNilaiByAvg instead.
        /// </summary>
        [Route("~/api/ujian/nilai/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetNilaiByUjianId(int id)
        {
            var resp = new ApiResponse<List<NilaiSiswaDTO>>();
            Expression<Func<JadwalUjianDTO, bool>> predicate = c => c.CabangID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var jadwalManager = new JadwalUjianManager();
            var jadwal = jadwalManager.GetById(id, currentUser.MemberID);

            if (jadwal.Jenis == 15) /// reguler/avg
            {
                var records = await GetNilaiByAvg(id, currentUser);
                // Indexing [0] cannot fail here, because GetNilaiByAvg always returns a list with
                // exactly one element.
                records[0].NamaPaket = jadwal.NamaPaket;

                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = records;
                return new IDEActionResult<ApiResponse<List<NilaiSiswaDTO>>>(Request, resp, HttpStatusCode.OK);
            }

            var mngr = new UjianManager();
            var _model = await Task.Run(() =>
            {
                // A caller without a SiswaID is looked up with 0; the last flag is false here and
                // true in GetNilaiByUjianIdAndSiswa.
                return mngr.GetNilaiSiswa(id, currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID, false);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = _model;

            return new IDEActionResult<ApiResponse<List<NilaiSiswaDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/ujian/nilai/{id}/{siswaId}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetNilaiByUjianIdAndSiswa(int id, int siswaId)
        {
            var resp = new ApiResponse<List<NilaiSiswaDTO>>();
            Expression<Func<JadwalUjianDTO, bool>> predicate = c => c.CabangID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var mngr = new UjianManager();
            var _model = await Task.Run(() =>
            {
                // Students always get their own SiswaID, whatever siswaId is in the route; other
                // roles read the student named in the route.
                return mngr.GetNilaiSiswa(id, currentUser.RoleCode == "S" ? currentUser.SiswaID.GetValueOrDefault() : siswaId, currentUser.MemberID, true);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = _model;

            return new IDEActionResult<ApiResponse<List<NilaiSiswaDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns the exam content from Redis for every caller, regardless of the UsingRedis and
        /// UsingCacheForUjian settings.
        /// </summary>
        [Route("~/api/ujian/hitung-cepat/{jadwalUjianID}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetUjianHitungCepat(int jadwalUjianID)
        {
            var resp = new ApiResponse<UjianDTO>();

            if (jadwalUjianID == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var redisService = new RedisService();

            resp.Data = await redisService.GetCachePembahasan(jadwalUjianID, currentUser.MemberID);
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<UjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/ujian/nilai-hitung-cepat/{jadwalUjianID}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetNilaiHitungCepat(int jadwalUjianID)
        {
            var resp = new ApiResponse<JadwalUjianNilaiHitungCepatDTO>();
            Expression<Func<JadwalUjianDTO, bool>> predicate = c => c.CabangID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var mngr = new UjianManager();
            // The request is scoped to the caller's own SiswaID, which may be null for roles with
            // no student record; the manager also receives the caller.
            var _model = mngr.GetNilaiHitungCepat(new ReportHitungCepatRequestDto { JadwalUjianID = jadwalUjianID, SiswaID = currentUser.SiswaID }, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = _model;

            return new IDEActionResult<ApiResponse<JadwalUjianNilaiHitungCepatDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/ujian/nilai-hitung-cepat-detail/{jadwalUjianID}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetDetailNilaiHitungCepat(int jadwalUjianID)
        {
            var resp = new ApiResponse<List<JadwalUjianNilaiHitungCepatDTO>>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var mngr = new UjianManager();
            // Same request shape as GetNilaiHitungCepat, but returns a list of per-item results.
            var _records = mngr.GetDetailNilaiHitungCepat(new ReportHitungCepatRequestDto { JadwalUjianID = jadwalUjianID, SiswaID = currentUser.SiswaID }, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = _records;

            return new IDEActionResult<ApiResponse<List<JadwalUjianNilaiHitungCepatDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Loads the exam for a schedule id and member, preferring Redis, then the in-process
        /// cache, then the database. Because each branch returns, only one source is queried.
        /// </summary>
        private async Task<UjianDTO> GetUjianDTO(int id, int memberID)
        {
            // use Distributed Cache / Redis

            bool isUsingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            bool isUsingCache = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);

            if (isUsingRedis)
            {
                var redisService = new RedisService();
                var redisResult = await redisService.GetCacheUjianAsync(id, memberID);
                return redisResult;
            }

            if (isUsingCache)
            {
                var cacheService = new CacheService();
                var cacheResult = await cacheService.GetCacheUjianAsync(id, memberID);
                return cacheResult;
            }

            var manager = new UjianManager();
            // The database fallback runs synchronously even though the method is async.
            var data = manager.GetByJadwalId(id, memberID, true, false);
            return data;
        }

        /// <summary>
        /// Builds one summary row of per-subject results for the caller's attendance on a schedule,
        /// and sets an overall percentage from the totals.
        /// </summary>
        private async Task<List<NilaiSiswaDTO>> GetNilaiByAvg(int id, CurrentUser currentUser)
        {
            // The list always holds exactly one element with an empty Details list, so callers can
            // index [0] even when no attendance exists.
            var actualData = new List<NilaiSiswaDTO>
            {
                new NilaiSiswaDTO
                {
                    Details = new List<NilaiSummaryDTO>()
                }
            };

            var jadwalManager = new JadwalUjianAbsensiManager();
            var dataAbsen = jadwalManager.Get(id, currentUser.UserID, currentUser.MemberID);

            // With no attendance, Details stays empty, both sums below are 0, and TotalNilai
            // becomes 0.
            if (dataAbsen != null)
            {
                var _jNManager = new JadwalUjianNilaiManager();
                var _jNs = _jNManager.GetByAbsensiId(dataAbsen.JadwalUjianAbsensiID, currentUser.MemberID);

                var paketManager = new PaketManager();
                _jNs.ForEach(x =>
                {
                    // One subject-package lookup runs for each score row, to get its JumlahSoal
                    // and Passing values; a null Passing becomes 0.
                    var _pp = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                    actualData[0].Details.Add(new NilaiSummaryDTO
                    {
                        JadwalUjianAbsensiID = dataAbsen.JadwalUjianAbsensiID,
                        JadwalUjianNilaiID = x.JadwalUjianNilaiID,
                        PaketPelajaranID = x.PaketPelajaranID,
                        Passing = _pp.Passing.GetValueOrDefault(),
                        Pelajaran = x.NamaPelajaran,
                        JumlahSoal = _pp.JumlahSoal,
                        Benar = x.Benar ?? 0,
                        Salah = x.Salah ?? ((x.Kosong == null) ? null : -x.Kosong) ?? 0,
                        Kosong = x.Kosong ?? 0,
                        PersentaseBenar = Math.Round(x.PersentaseBenar ?? 0, 2)
                    });
                });
            }

            var allBenar = actualData[0].Details.Sum(s => s.Benar);
            var allSoal = actualData[0].Details.Sum(s => s.JumlahSoal);
            // The total is correct answers over all questions, as a percentage. For example, Benar
            // 30 and 45 with JumlahSoal 40 and 50 gives 75 × 100.0 / 90 = 83.33. The zero check
            // avoids dividing by 0 when no questions are counted, and Math.Round uses banker's
            // rounding at midpoints.
            actualData[0].TotalNilai = allSoal == 0 ? 0 : Math.Round((allBenar * 100.0) / allSoal, 2);

            return actualData;
        }
    }
}
