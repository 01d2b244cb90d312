/*
 * Accepts a batch of answer entries (KantongJson) for one attendance record and writes them to a
 * separate database reached by its own connection string. Both actions reject a null body, start
 * the write with Task.Run and return 200 "Success" at once, so the caller never learns whether the
 * write succeeded. InsertMultiple replaces everything stored for the schedule and attendance pair,
 * and only when the batch is larger than the stored count. InsertMultipleAutoSave passes just the
 * submitted entries to a delete and then an insert.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Configuration;
using System.Web.Http;
using System.Net;
using TELVILIO.Common.Http;
using System.Threading.Tasks;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    [RoutePrefix("api/jawaban")]
    public class JawabanController : ApiController
    {
        readonly UjianManager ujianManager;
        private readonly RedisService redisService;

        readonly int timeOutInsertKantong;
        readonly int delayMultiInsertKantong;
        /// <summary>
        /// This is read when the controller is constructed. If the named connection string is
        /// missing, the indexer returns null and reading ConnectionString throws.
        /// </summary>
        readonly string kantongConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

        public JawabanController()
        {
            ujianManager = new UjianManager();
            redisService = new RedisService();
            // Convert turns a missing setting into 0. The delay goes through ToInt16, so values
            // above 32767 throw OverflowException.
            timeOutInsertKantong = Convert.ToInt32(ConfigurationManager.AppSettings["TimeOutInsertKantong"]);
            delayMultiInsertKantong = Convert.ToInt16(ConfigurationManager.AppSettings["DelayMultiInsertKantong"]);
        }

        [Route("multiple")]
        [HttpPost]
        public async Task<IHttpActionResult> InsertMultiple([FromBody] JadwalUjianAbsensiDTO value)
        {
            var apiResponse = new ApiResponse<string>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // This task is discarded and not awaited. The work runs after the response is sent,
            // and its exceptions never reach this request.
            _ = Task.Run(async () =>
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                var rawManager = new RawManager();
                var jumlahKantong = value.KantongJson.Count;
                // This is the number of rows already stored for this schedule and attendance pair.
                var jumlahKantongDb = rawManager.GetCountKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, kantongConnectionString, currentUser);

                // For example, 10 submitted entries against 8 stored leads to a replace. 8 against
                // 10, or 10 against 10, does nothing.
                if (jumlahKantong > jumlahKantongDb)
                {
                    value.CreatedBy = currentUser.UserID;
                    value.UpdatedBy = currentUser.UserID;
                    value.MemberID = currentUser.MemberID;

                    var dataPembahasanCache = await redisService.GetCachePembahasan(value.JadwalUjianID, currentUser.MemberID);

                    var soals = await redisService.GetSoal(value.JadwalUjianID, currentUser.MemberID);

                    // The questions come from the Redis cache and are used to turn the JSON
                    // entries into rows.
                    var kantong = ujianManager.ConvertToKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, value.KantongJson, soals, currentUser);

                    // The existing rows are deleted before the insert, so the stored set is
                    // replaced as a whole and not appended to.
                    rawManager.DeleteKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, kantongConnectionString, currentUser);

                    rawManager.MultiInsertKantong(kantong, kantongConnectionString, timeOutInsertKantong, delayMultiInsertKantong);
                }
            });

            apiResponse.StatusCode = (int)HttpStatusCode.OK;
            apiResponse.Message = "Success";

            return new IDEActionResult<ApiResponse<string>>(Request, apiResponse, HttpStatusCode.OK);
        }

        [Route("multiple-auto-save")]
        [HttpPost]
        public async Task<IHttpActionResult> InsertMultipleAutoSave([FromBody] JadwalUjianAbsensiDTO value)
        {
            var apiResponse = new ApiResponse<string>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            _ = Task.Run(async () =>
            {
                var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var rawManager = new RawManager();
            var jumlahKantong = value.KantongJson.Count;

            // An empty batch writes nothing.
            if (jumlahKantong > 0)
            {
                value.CreatedBy = currentUser.UserID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var soals = await redisService.GetSoal(value.JadwalUjianID, currentUser.MemberID);

                var kantong = ujianManager.ConvertToKantong(value.JadwalUjianID, value.JadwalUjianAbsensiID, value.KantongJson, soals, currentUser);
                // The converted list itself is passed to MultiDeleteKantong and then
                // MultiInsertKantong, with the same timeout and delay settings. InsertMultiple
                // instead deletes by schedule and attendance id.
                rawManager.MultiDeleteKantong(kantong, kantongConnectionString, timeOutInsertKantong, delayMultiInsertKantong);

                rawManager.MultiInsertKantong(kantong, kantongConnectionString, timeOutInsertKantong, delayMultiInsertKantong);
            }
                });

            apiResponse.StatusCode = (int)HttpStatusCode.OK;
            apiResponse.Message = "Success";

            return new IDEActionResult<ApiResponse<string>>(Request, apiResponse, HttpStatusCode.OK);
        }

    }
}
