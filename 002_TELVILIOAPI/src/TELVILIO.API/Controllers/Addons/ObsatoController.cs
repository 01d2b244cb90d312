/*
 * Serves the HTTP endpoints for program packages, their purchases and payment proofs, a student's
 * tryout, video and online-class items, exam results, rankings, dashboards and promo codes. Many
 * actions read the three connection strings and build an ObsatoService per request. Others query
 * the databases directly with Dapper, wrapping each synchronous call in Task.Run. A purchase
 * either has a Midtrans token created lazily when it is read through GetBeliV2, after which the
 * Midtrans status callback can move it to status 3, or it gets an uploaded proof, which sets its
 * status to 2 or 3. A package read by id is cached in Redis, and updating or deleting a package
 * removes that cache entry. Every result is wrapped in an ApiResponse and returned through
 * IDEActionResult with an explicit HTTP status.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Addon.Obsato;
using TELVILIO.Addon.Obsato.Dtos;
using TELVILIO.Addon.Obsato.Enum;
using TELVILIO.Addon.Obsato.Model;
using TELVILIO.Addon.Obsato.Manager;
using TELVILIO.Common;
using Dapper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using StackExchange.Redis;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using TELVILIO.Addon.Global.Manager;
using PaketProgramManager = TELVILIO.Addon.Obsato.Manager.PaketProgramManager;
using BeliManager = TELVILIO.Addon.Obsato.Manager.BeliManager;

namespace TELVILIO.API.Controllers.Addons
{
    /// <summary>
    /// Class-level Authorize means each action needs an authenticated caller unless it carries
    /// AllowAnonymous. Actions that call CustomAuthorize.GetCurrentUser take the user's UserID,
    /// SiswaID, UserName or MemberID from it to stamp or filter rows. The fixed member id 2 used in
    /// several actions is passed to the managers and external services as it stands.
    /// </summary>
    [Authorize]
    public class ObsatoController : ApiController
    {
        /// <summary>
        /// Registration endpoint open to anonymous callers. It hands the body to
        /// ObsatoService.CreatePendaftarAsync with the flag false. The service's own StatusCode
        /// decides the HTTP status: 200 maps to OK, and any other code returns the same body with
        /// HTTP 500, so clients must read the body to see why.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/obsato/daftar")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> Daftar([FromBody] DaftarDTO value)
        {
            // A missing or unparsable body binds to null. Throwing ApiException here stops the
            // request before any configuration is read or any database is touched.
            if (value == null)
                throw new ApiException("Bad Request");

            // All three connection strings are needed because ObsatoService works across the main,
            // Obsato and Global databases. If a name is missing from configuration, the indexer
            // yields null and this line throws before any work is done.
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            // The service returns a full ApiResponse<DaftarDTO>, so this action passes it through
            // unchanged and only chooses the HTTP status.
            var response = await service.CreatePendaftarAsync(value, false);
            if (response.StatusCode == 200)
            {
                return new IDEActionResult<ApiResponse<DaftarDTO>>(this.Request, response, System.Net.HttpStatusCode.OK);
            }
            else
            {
                return new IDEActionResult<ApiResponse<DaftarDTO>>(this.Request, response, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Confirms a registration token without authentication. Konfirmasi returns a bare int code
        /// rather than a response object, so this action builds the ApiResponse itself from that
        /// code.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/obsato/konfirmasi")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PendaftarDTO>))]
        public async Task<IHttpActionResult> KonfirmasiPost([FromBody] PendaftarDTO value)
        {
            // The response is created up front because both the failure branch and the success
            // branch fill the same object.
            var resp = new ApiResponse<PendaftarDTO>();
            if (value == null)
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var statusUpdate = await service.Konfirmasi(value.Token);
            // Any code other than 200 is a failure and returns HTTP 500 with that code in the
            // body. Only 1005 (token already confirmed) and 1006 (data not found) get a message.
            // Any other failing code is returned with an empty message.
            if (statusUpdate != 200)
            {
                resp.StatusCode = statusUpdate;
                if (statusUpdate == 1005) {
                    resp.Message = "Token telah terkonfirmasi.";
                }
                else if (statusUpdate == 1006)
                {
                    resp.Message = "Data tidak ditemukan.";
                }
                return new IDEActionResult<ApiResponse<PendaftarDTO>>(this.Request, resp, System.Net.HttpStatusCode.InternalServerError);
            }

            // Success carries no data. The client only learns that the token for value.Token was
            // confirmed.
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PendaftarDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// GET and POST variants share GetPaketProgram so both routes return the same home-list
        /// page. The GET form binds the paging request from the query string, and the POST form
        /// binds it from the body.
        /// </summary>
        [Route("~/api/obsato/paket-program")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketProgramMethodGET([FromUri]ApiRequestList value)
        {
            return await GetPaketProgram(value);
        }

        [Route("~/api/obsato/paket-program-post")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketProgramMethodPost([FromBody] ApiRequestList value)
        {
            return await GetPaketProgram(value);
        }

        /// <summary>
        /// Master package list: calls PaketProgramManager.GetPage with no type flag. Unlike the
        /// other list actions, it does not restrict the page to home, video or online-class
        /// packages.
        /// </summary>
        [Route("~/api/obsato/master-paket-program")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetMasterPaketProgram([FromBody] ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetPage(value, current)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Same paging call as the master list, but with isVideo: 1 so the manager returns only
        /// video packages. The response shape is identical, which lets one client list component
        /// serve all these routes.
        /// </summary>
        [Route("~/api/obsato/paket-video-post")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketVideoPost([FromBody] ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetPage(value, current, isVideo: 1)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Online-class package list: the same manager call with isKelasOnline: 1 in place of the
        /// video flag.
        /// </summary>
        [Route("~/api/obsato/paket-kelas-online-post")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketKelasOnlinePost([FromBody] ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetPage(value, current, isKelasOnline: 1)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Records a payment proof for an existing purchase, then sets that purchase's status. The
        /// default status is 2. It becomes 3 when the purchase has Jenis 1, or when it is free
        /// (Harga 0) and its PromoKode is in the fixed list below. On status 3 the student's tryout
        /// entry is created or updated. A notification is sent for Jenis 2 and 3 purchases.
        /// </summary>
        [Route("~/api/obsato/paket-program/bukti")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> UploadBuktiTransasksi([FromBody] PaketProgramBeliBuktiDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliBuktiDTO>();
            var userDTO = new UserDTO();
            if (value == null)
                throw new ApiException("Bad Request");

            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            // Fixed member id passed to SiswaManager.GetByUsername further down. It is also
            // stamped onto the proof as MemberID.
            int memberID = 2;
            var siswaManager = new SiswaManager();
            NotificationService notificationService = new NotificationService();
            // One Obsato connection serves the purchase lookup, the proof insert, the status
            // update and the summary join. All of these run in order on it.
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var dateNow = DateTimeExtension.GetUTC();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                // The creator and UTC timestamp are written onto the request object itself,
                // because Dapper binds the insert and update parameters from value's properties by
                // name.
                value.CreatedBy = current.UserID;
                value.CreatedDate = dateNow;
                value.MemberID = memberID;
                // Start from status 2. The checks below may raise it to 3, and whichever value is
                // left is the one written by the update at the next step.
                value.StatusID = 2;

                var sqlPaketProgramBeli = "select * from PaketProgramBeli pp where pp.PaketProgramBeliID=@PaketProgramBeliID";
                // Task.Run moves the synchronous Dapper query onto a thread-pool thread and awaits
                // it. Only @PaketProgramBeliID from value is referenced by the SQL. FirstOrDefault
                // yields null when no purchase has that id, and then the status stays 2.
                var paketProgramBeli = await Task.Run(() => cn.Query<PaketProgramBeli>(sqlPaketProgramBeli, value).FirstOrDefault());
                if(paketProgramBeli != null)
                {
                    // Example: a purchase with Jenis 1 goes straight to status 3 whatever its
                    // price. A Jenis 2 purchase with Harga 50000 stays at status 2 and waits for
                    // confirmation.
                    if (paketProgramBeli.Jenis == 1)
                        value.StatusID = 3;
                    else
                    {
                        // Both conditions must hold. A Harga 0 purchase with PromoKode "NB1302"
                        // reaches status 3, but a Harga 0 purchase with a code not in the list, or
                        // with no code, stays at 2. Contains on the array compares strings
                        // exactly, so case matters.
                        if (paketProgramBeli.Harga == 0 && // gratis paket
                           new string[] { "LCMAI1302", "LCMAI1301", "NB1302", 
                            "LCMAI1303", "LCMAI1304", "LCMAI1305", 
                            "LCMAI1306", "LCMAI1307", "LCMAI1308", "LCMAI1309", "LCMAI1310" }.Contains(paketProgramBeli.PromoKode))
                        {
                            value.StatusID = 3;
                        }
                    }
                }

                // The insert has to come before the summary query further down. That query
                // inner-joins paketprogramBeliBukti, so without this row it would find nothing.
                var sql = "insert into paketprogramBeliBukti (paketProgramBeliID,atasNama,UrlImage1,UrlImage2,UrlImage3,CreatedBy,CreatedDate) ";
                sql += " values (@PaketProgramBeliID,@AtasNama,@UrlImage1,@UrlImage2,@UrlImage3,@CreatedBy,@CreatedDate)";
                var statusInsert = await Task.Run(() =>cn.Execute(sql, value));

                // Writes the status chosen above. Every purchase row with the given
                // PaketProgramBeliID gets StatusID, UpdatedBy and UpdatedDate taken from value's
                // properties.
                sql = "update paketProgramBeli set StatusID=@StatusID,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where PaketProgramBeliID=@PaketProgramBeliID";
                var statusUpdate = await Task.Run(() => cn.Execute(sql, value));


                // Only a proof that reached status 3 creates or updates the tryout entry, using
                // the purchase row read earlier and the current user. A proof left at status 2
                // creates nothing here.
                if (value.StatusID == 3)
                {
                    await service.CreateUpdateTryoutKu(paketProgramBeli, current);
                }

                #region CekTotal
                // Joins package, purchase and proof to get the package name, price and account
                // name for the notification text. If several proofs exist for the purchase,
                // FirstOrDefault takes whichever row the database returns first.
                var sqlTotal = "SELECT pp.Nama as NamaPaket,ppb.Harga,ppbb.AtasNama FROM PaketProgram pp" +
                    " inner join  paketProgramBeli ppb on pp.paketProgramID=ppb.paketProgramID" +
                    " inner join paketprogramBeliBukti ppbb on ppb.paketProgramBeliID=ppbb.paketProgramBeliID where ppb.PaketProgramBeliID=@PaketProgramBeliID";
                var paketProgram = await Task.Run(() => cn.Query<PaketProgramBeliBuktiDTO>(sqlTotal, value).FirstOrDefault());
                // Looks up the student by login name under member 2. Their Nama is used both as
                // the fallback account name and as the "Nama" line of the message.
                var current_user = siswaManager.GetByUsername(current.UserName, memberID);
                var nama = current_user.Nama;
                
                // When the proof was sent without an account name, the student's own name fills
                // it. The notification then never shows an empty "Atas Nama".
                if (string.IsNullOrEmpty(paketProgram.AtasNama))
                {
                    paketProgram.AtasNama = nama;
                }

                // Only Jenis 2 and 3 purchases send the Telegram message, so the Jenis 1 purchases
                // promoted automatically above send nothing. Example text: "Pembelian : <package>
                // \nHarga : Rp.50000 - Atas Nama : <name> \nNama  : <student>".
                if(paketProgramBeli.Jenis == 2 || paketProgramBeli.Jenis == 3)
                {
                    var text = string.Format("Pembelian : {0} \nHarga : Rp.{1} - Atas Nama : {2} \nNama  : {3}",
                    paketProgram.NamaPaket, paketProgram.Harga, paketProgram.AtasNama, nama);
                    var status = await notificationService.TelegramSendMemberAsync("MAX", text);
                }
                #endregion

                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramBeliBuktiDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Shared body of the two paket-program list routes. It calls GetPage with isListHome: 1
        /// for the current user and always answers HTTP 200 with the manager's page.
        /// </summary>
        private async Task<IHttpActionResult> GetPaketProgram(ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetPage(value, current, isListHome: 1)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Student-facing package list marked AllowAnonymous. It passes the paging request and
        /// whatever GetCurrentUser returns to ObsatoService.GetPaketProgramListForSiswaAsync.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/obsato/paket-program-for-siswa")]
        [HttpPost]
        public async Task<IHttpActionResult> GetPaketProgramForSiswa(ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = await service.GetPaketProgramListForSiswaAsync(value, current)
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns one package for the student, read through a Redis cache. The current student's
        /// purchase of it, and the Midtrans payment status when an order exists, are then attached.
        /// An id of 0 is rejected before anything is read.
        /// </summary>
        [Route("~/api/obsato/paket-program-for-siswa/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramView>))]
        public async Task<IHttpActionResult> GetPaketProgramForSiswaById(int id)
        {
            var resp = new ApiResponse<PaketProgramView>();
            if (id == 0)
                throw new ApiException("Bad Request");

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var redisService = new RedisService();
            var notificationService = new NotificationService();
            var memberId = 2;
            // Cache-aside read: the Redis copy is tried first. Only on a miss is the package
            // loaded from the service and written back. Later requests for the same id then skip
            // the database until UpdatePaketProgram or Delete removes the entry.
            var rslt = await redisService.GetMaxPaketProgram(id);
            if (rslt == null)
            {
                rslt = await service.GetPaketProgramForSiswaAsync(id, current);
                await redisService.SetMaxPaketProgram(rslt);
            }
            
            // The purchase is looked up on every request for the current user and attached after
            // the cache step, so it always comes from the service and never from the cache read.
            // When the package is not found at all, Data is null and the response is still HTTP
            // 200.
            if(rslt != null)
            {
                rslt.PaketProgramBeli = await service.GetPaketProgramBeli(id, current);

                // Midtrans is queried only when a purchase exists and has an OrderTransaction,
                // which is set when a payment token is created. The live Midtrans status is then
                // reported for that order under member 2.
                if (rslt.PaketProgramBeli != null && rslt.PaketProgramBeli.OrderTransaction != null)
                {
                    rslt.PaketProgramBeli.MidtransResponse = await notificationService.MidtransStatusAsync(memberId, 
                        rslt.PaketProgramBeli.OrderTransaction);
                }
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<PaketProgramView>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Creates a package from the body through PaketProgramManager.Create with the current
        /// user. The response carries no data, only the success status.
        /// </summary>
        [Route("~/api/obsato/paket-program")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgram>))]
        public async Task<IHttpActionResult> CreatePaketProgram([FromBody] PaketProgram value)
        {
            var resp = new ApiResponse<PaketProgram>();
            if (value == null)
                throw new ApiException("Bad Request");

            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var create = await manager.Create(value, CustomAuthorize.GetCurrentUser(this.ActionContext));

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgram>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Updates a package and then drops its Redis entry. The next GetPaketProgramForSiswaById
        /// for this id reloads it from the database instead of serving the old copy.
        /// </summary>
        [Route("~/api/obsato/paket-program")]
        [HttpPut]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramUpdate>))]
        public async Task<IHttpActionResult> UpdatePaketProgram([FromBody] PaketProgramUpdate value)
        {
            var resp = new ApiResponse<PaketProgramUpdate>();
            if (value == null)
                throw new ApiException("Bad Request");

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var redisService = new RedisService();
            // The cache is cleared only after the update completes. A failing update throws before
            // this step and leaves the cached copy in place.
            await manager.Update(value, current);
            redisService.DeletePaketProgram(value.PaketProgramID, 2);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramUpdate>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Deletes a package by id from the query string, then removes its Redis entry in the same
        /// way as the update. An id of 0 is rejected.
        /// </summary>
        [Route("~/api/obsato/paket-program")]
        [HttpDelete]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            var resp = new ApiResponse<PaketProgramDTO>();
            if (id == 0)
                throw new ApiException("Bad Request");

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var redisService = new RedisService();
            await manager.Delete(id);
            redisService.DeletePaketProgram(id, 2);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Admin-side read of one package straight from PaketProgramManager, with no cache and no
        /// purchase data. A missing package gives Data null with HTTP 200.
        /// </summary>
        [Route("~/api/obsato/paket-program/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramView>))]
        public async Task<IHttpActionResult> GetById(int id)
        {
            var resp = new ApiResponse<PaketProgramView>();
            if (id == 0)
                throw new ApiException("Bad Request");

            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var rslt = await manager.GetById(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<PaketProgramView>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Creates a purchase for the current user through ObsatoService. The service's StatusCode
        /// decides the reply: 200 gives HTTP 200, and anything else gives HTTP 500 with the same
        /// body.
        /// </summary>
        [Route("~/api/obsato/paket-program/beli")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> Beli([FromBody] PaketProgramBeliDTO value)
        {
            if (value == null)
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var create = await service.CreatePaketProgramBeli(value, CustomAuthorize.GetCurrentUser(this.ActionContext));
            if (create.StatusCode == 200)
            {
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(this.Request, create, System.Net.HttpStatusCode.OK);
            }
            else
            {
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(this.Request, create, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Reads a purchase by id through GetPembelianByBeliId. No current user is passed here, so
        /// unlike GetBeliV2 this lookup is not limited to the caller's own purchases.
        /// </summary>
        [Route("~/api/obsato/paket-program/beli/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> GetBeli(long id)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var respGetBeli = await service.GetPembelianByBeliId(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = respGetBeli;
            
            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Reads the caller's own purchase. For an unpaid Midtrans purchase it also creates the
        /// payment token on first read. The SQL filters on the current SiswaID, so another
        /// student's purchase id returns Data null.
        /// </summary>
        [Route("~/api/obsato/v2/paket-program/beli/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> GetBeliV2(long id)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
                throw new ApiException("Bad Request");

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var sql = "SELECT pb.*,p.nama FROM PaketProgramBeli pb left join PaketProgram p on pb.paketProgramID=p.paketProgramID where pb.PaketProgramBeliID=@id and pb.SiswaID=@SiswaID ";
                var paketProgramBeli = await Task.Run(() => cn.Query<PaketProgramBeliDTO>(sql, new { id = id, SiswaID = current.SiswaID }).FirstOrDefault());

                // A token is created only when all four hold: a row was found, MetodeBayar is 0,
                // StatusID is 1 and TokenTransaction is empty. Once a token is stored, later reads
                // skip this block, so each purchase gets at most one Midtrans transaction through
                // this path.
                if (paketProgramBeli != null && paketProgramBeli.MetodeBayar == 0 && paketProgramBeli.StatusID == 1 && string.IsNullOrEmpty(paketProgramBeli.TokenTransaction))
                {
                    // CreateMidtrans fills OrderTransaction, TokenTransaction, StatusTransaction
                    // 201 and UpdatedBy when Harga > 0. The service then persists those fields.
                    // For Harga 0 the object comes back unchanged and is still passed to
                    // UpdateTokenPaketProgram.
                    paketProgramBeli = await CreateMidtrans(paketProgramBeli, current);
                    await service.UpdateTokenPaketProgram(paketProgramBeli, current);
                }

                resp.Data = paketProgramBeli;
                cn.Close();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Paged purchase list for the admin screen, from PembelianManager.GetPage with the current
        /// user.
        /// </summary>
        [Route("~/api/obsato/pembelian-paket")]
        [HttpPost]
        public async Task<IHttpActionResult> GetPembelianPaket([FromBody] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<PembelianPaketDto>>();
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PembelianManager(connectionString);
            resp.Data = await manager.GetPage(value, current);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<ApiResponseList<PembelianPaketDto>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// One purchase in the admin view shape by id. An id of 0 is rejected before the manager is
        /// called.
        /// </summary>
        [Route("~/api/obsato/pembelian-paket/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PembelianPaketDto>))]
        public async Task<IHttpActionResult> GetPembelianPaketById(long id)
        {
            var resp = new ApiResponse<PembelianPaketDto>();
            if (id == 0)
                throw new ApiException("Bad Request");

            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PembelianManager(connectionString);
            resp.Data = await manager.GetPembelianPaketById(id);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PembelianPaketDto>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        [Route("~/api/obsato/pembelian-paket")]
        [HttpPut]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> UpdatePembelianPaket([FromBody] PaketProgramBeliBuktiDTO value)
        {
            return await UpdatePembelianPaketAsync(value);
        }

        /// <summary>
        /// Shared body of the PUT route. ObsatoService.UpdatePaketProgramBeli takes the
        /// proof-shaped body and the current user, and this method only reports success.
        /// </summary>
        private async Task<IHttpActionResult> UpdatePembelianPaketAsync(PaketProgramBeliBuktiDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliBuktiDTO>();
            if (value == null)
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            await service.UpdatePaketProgramBeli(value, CustomAuthorize.GetCurrentUser(this.ActionContext));
             
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramBeliBuktiDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Imports purchases for one package. PaketProgramID 0 is rejected, and the service returns
        /// one ImportPembelianMessage per outcome, which is sent back as Data.
        /// </summary>
        [Route("~/api/obsato/pembelian-paket/import")]
        [HttpPost]
        public async Task<IHttpActionResult> ImportPembelianPaket([FromBody] ImportPembelianRequest value)
        {
            var resp = new ApiResponse<List<ImportPembelianMessage>>();
            if (value.PaketProgramID == 0)
                throw new ApiException("Bad Request");

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            resp.Data = await service.ImportPembelian(value, current);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<List<ImportPembelianMessage>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// The tryoutku, videoku and kelasonline list actions all call GetPaketKu and differ only
        /// in tipe: 3 here, 1 for videos and 2 for online classes. The service builds the whole
        /// response, including the page.
        /// </summary>
        [Route("~/api/obsato/tryoutku")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutku([FromBody] ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);

            var resp = await service.GetPaketKu(value, tipe: 3, current: current);
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        [Route("~/api/obsato/videoku")]
        [HttpPost]
        public async Task<IHttpActionResult> GetVideoku([FromBody] ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);

            var resp = await service.GetPaketKu(value, tipe: 1, current: current);
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }


        /// <summary>
        /// One video item owned by the current student, read from ViewVideoKu by tryoutKuID. The
        /// SiswaID filter means someone else's id yields Data null while still returning HTTP 200.
        /// </summary>
        [Route("~/api/obsato/videoku/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetVideokuById(long id)
        {
            var resp = new ApiResponse<TryoutKuDTO>();
            var record = new TryoutKuDTO();
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                var sql = "select * from ViewVideoKu where tryoutKuID=@id and SiswaID=@SiswaID";
                record = await Task.Run(() => cn.Query<TryoutKuDTO>(sql, new { SiswaID = current.SiswaID, id = id }).FirstOrDefault());
                cn.Close();

                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = record;
                return new IDEActionResult<ApiResponse<TryoutKuDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Paged video list. The filter DTO and the paging request are both bound from the query
        /// string and passed with the current user to GetPageVideo.
        /// </summary>
        [Route("~/api/obsato/videoku/list")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetVideokuList([FromUri]VideoKuDto value, [FromUri]ApiRequestList apiRequestList)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);

            var resp = await service.GetPageVideo(value, apiRequestList, current);
            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramVideo>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        #region KelasOnline
        /// <summary>
        /// Online-class list for the student: the same GetPaketKu call with tipe 2.
        /// </summary>
        [Route("~/api/obsato/kelasonline")]
        [HttpPost]
        public async Task<IHttpActionResult> GetKelasOnline([FromBody] ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);

            var resp = await service.GetPaketKu(value, tipe: 2, current: current);
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }


        /// <summary>
        /// One online-class item from ViewKelasOnline, scoped to the current SiswaID in the same
        /// way as the video item.
        /// </summary>
        [Route("~/api/obsato/kelasonline/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetKelasOnlineById(long id)
        {
            var resp = new ApiResponse<TryoutKuDTO>();
            var record = new TryoutKuDTO();
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                var sql = "select * from ViewKelasOnline where tryoutKuID=@id and SiswaID=@SiswaID";
                record = await Task.Run(() => cn.Query<TryoutKuDTO>(sql, new { SiswaID = current.SiswaID, id = id }).FirstOrDefault());
                cn.Close();

                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = record;
                return new IDEActionResult<ApiResponse<TryoutKuDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Paged online-class list, with filter and paging taken from the query string, returning
        /// PaketProgramStreamingView rows.
        /// </summary>
        [Route("~/api/obsato/kelasonline/list")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetKelasOnlineList([FromUri]KelasOnlineDto value, [FromUri]ApiRequestList apiRequestList)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);

            var resp = await service.GetPageKelasOnline(value, apiRequestList, current);
            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramStreamingView>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }
        #endregion

        /// <summary>
        /// One tryout item of the current student from VTryoutKu, with a display status added. For
        /// Jenis 3 items, ShowRegular is also set when any of its packages already has an
        /// attendance record.
        /// </summary>
        [Route("~/api/obsato/tryoutku/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuById(long id)
        {
            var resp = new ApiResponse<TryoutKuDTO>();
            var record = new TryoutKuDTO();
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                var sql = "select * from VTryoutKu where tryoutKuID=@id and SiswaID=@SiswaID";
                record = await Task.Run(() => cn.Query<TryoutKuDTO>(sql, new { SiswaID = current.SiswaID, id = id }).FirstOrDefault());
                string StatusName, StatusStyle;
                // Status text and label style are derived here, not in the view. The end date is
                // checked before the StatusID, as worked through in SetStatusPaketBeli.
                SetStatusPaketBeli(record.StatusID, record.TanggalSelesai, out StatusName, out StatusStyle);
                record.StatusName = StatusName;
                record.StatusStyle = StatusStyle;
                // JadwalUjianAbsensiID > 0 picks packages the student has an attendance row for.
                // One such row is enough to set ShowRegular true. With none, ShowRegular keeps its
                // default.
                if (record.Jenis == 3)
                {
                    var sql1 = "select * from VTryoutKuPaket where SiswaID=@SiswaID and TryoutKuID=@TryoutKuID and JadwalUjianAbsensiID>0";
                    var paket = await Task.Run(() => cn.Query<TryoutKuPaketDTO>(sql1, new { SiswaID = current.SiswaID, TryoutKuID = record.TryoutKuID }).FirstOrDefault());
                    if (paket != null)
                        record.ShowRegular = true;
                }
                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = record;
            return new IDEActionResult<ApiResponse<TryoutKuDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Lists every package row of one tryout item for the current student. The totals are the
        /// number of rows returned, since there is no paging.
        /// </summary>
        [Route("~/api/obsato/tryoutku/paket")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuPaket([FromUri]TryoutKuPaketDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuPaketDTO>>();
            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            var records = new List<TryoutKuPaketDTO>();
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                var sql = "select * from VTryoutKuPaket where SiswaID=@SiswaID and TryoutKuID=@TryoutKuID";
                records = await Task.Run(() => cn.Query<TryoutKuPaketDTO>(sql, new { UserID = current.UserID, SiswaID = current.SiswaID, TryoutKuID = value.TryoutKuID }).ToList());
                totalRecords = (records ?? new List<TryoutKuPaketDTO>()).Count();
                totalRecordsFiltered = totalRecords;
                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<TryoutKuPaketDTO>
            {
                Records = records,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuPaketDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Same as the package list but only rows with JadwalUjianAbsensiID &gt; 0, so packages the
        /// student never sat are left out of the discussion list.
        /// </summary>
        [Route("~/api/obsato/tryoutku/paket-pembahasan")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuPaketPembahasan([FromUri]TryoutKuPaketDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuPaketDTO>>();
            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            var records = new List<TryoutKuPaketDTO>();
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                var sql = "select * from VTryoutKuPaket where SiswaID=@SiswaID and TryoutKuID=@TryoutKuID and JadwalUjianAbsensiID > 0";
                records = await Task.Run(() => cn.Query<TryoutKuPaketDTO>(sql, new { SiswaID = current.SiswaID, TryoutKuID = value.TryoutKuID }).ToList());
                totalRecords = (records ?? new List<TryoutKuPaketDTO>()).Count();
                totalRecordsFiltered = totalRecords;
                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<TryoutKuPaketDTO>
            {
                Records = records,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuPaketDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Result per package for a tryout item from ObsatoService.GetHasilPaket. PageIndex and
        /// PageSize are 0 and both totals equal the row count, because the list is returned
        /// unpaged.
        /// </summary>
        [Route("~/api/obsato/tryoutku/hasil-paket")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuHasilPaket([FromUri]TryoutKuHasilPaketDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuHasilPaketDTO>>();

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var cache = new CacheService();
            var records = await service.GetHasilPaket(value, current);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<TryoutKuHasilPaketDTO>
            {
                PageIndex = 0,
                PageSize = 0,
                Records = records,
                TotalRecords = (records ?? new List<TryoutKuHasilPaketDTO>()).Count(),
                TotalRecordsFiltered = (records ?? new List<TryoutKuHasilPaketDTO>()).Count()
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuHasilPaketDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Interest and aptitude test result for one id and the current user, returned as the
        /// service builds it.
        /// </summary>
        [Route("~/api/obsato/tes-minat-bakat/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTesMinatBakat(int id)
        {
            var resp = new ApiResponse<TesMinatBakatDTO>();
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var data = await service.GetTesMinatBakat(id, current);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<TesMinatBakatDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Cancels one of the caller's purchases by id through BatalkanPembelianPaketProgram. A
        /// service StatusCode of 200 gives HTTP 200, and anything else gives HTTP 500 with the
        /// service's body.
        /// </summary>
        [Route("~/api/obsato/tryoutku/batalkan")]
        [HttpDelete]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> CancelTryout(int id)
        {
            if (id == 0)
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var statusUpdate = await service.BatalkanPembelianPaketProgram(id, CustomAuthorize.GetCurrentUser(this.ActionContext));
            if (statusUpdate.StatusCode == 200)
            {
                return new IDEActionResult<ApiResponse<string>>(this.Request, statusUpdate, System.Net.HttpStatusCode.OK);
            }
            else
            {
                return new IDEActionResult<ApiResponse<string>>(this.Request, statusUpdate, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Lists every purchase of the current student joined with its package, each with a status
        /// label. There is no paging, so the totals equal the number of rows.
        /// </summary>
        [Route("~/api/obsato/pembahasan")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPembahasan([FromUri] TryoutKuDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuDTO>>();
            var payload = value;
            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            List<TryoutKuDTO> records = new List<TryoutKuDTO>();
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                var siswaID = current.SiswaID;

                var sql = "select pb.PaketProgramBeliID,pb.SiswaID,pb.Harga,pb.StatusID,p.Nama,p.Jenis,p.TanggalSelesai,p.Keterangan,p.UrlImage from PaketProgramBeli pb inner join VPaketProgram p on pb.PaketProgramID=p.PaketProgramID where pb.siswaID=@siswaID";
                records = await Task.Run(() => cn.Query<TryoutKuDTO>(sql, new { siswaID = siswaID }).ToList());
                // Each row gets its label from its own StatusID and TanggalSelesai. Two purchases
                // with the same status can therefore show different labels if one package has
                // already ended.
                foreach (var record in records)
                {
                    string StatusName, StatusStyle;
                    SetStatusPaketBeli(record.StatusID, record.TanggalSelesai, out StatusName, out StatusStyle);
                    record.StatusName = StatusName;
                    record.StatusStyle = StatusStyle;
                }
                totalRecords = (records ?? new List<TryoutKuDTO>()).Count();
                totalRecordsFiltered = totalRecords;
                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<TryoutKuDTO>
            {
                Records = records,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);

        }

        /// <summary>
        /// Stores the student's chosen target, a passing and passing detail pair, for a tryout
        /// through the service, stamped with the current user.
        /// </summary>
        [Route("~/api/obsato/tryoutku/passing")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> CreatePassingTryout([FromBody] TryoutKuPassingDTO value)
        {
            var resp = new ApiResponse<TryoutKuPassingDTO>();
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            await service.CreateTryoutKuPassing(value, CustomAuthorize.GetCurrentUser(this.ActionContext));
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TryoutKuPassingDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Changes the target on an existing TryoutKuPassing row. The WHERE clause also requires
        /// CreatedBy to equal the current UserID, so a row created by someone else is left
        /// untouched. The action still answers HTTP 200 when zero rows match.
        /// </summary>
        [Route("~/api/obsato/tryoutku/passing")]
        [HttpPut]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> UpdatePassingTryout(long id, [FromBody] TryoutKuPassingDTO value)
        {
            var resp = new ApiResponse<TryoutKuPassingDTO>();
            var record = new PaketProgramBeliDTO();
            
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
                value.UpdatedBy = current.UserID;
                value.UpdatedDate = DateTimeExtension.GetUTC();
                var sql = "update TryoutKuPassing set PassingID=@PassingID,PassingDetailID=@PassingDetailID,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where TryoutKuPassingID=@TryoutKuPassingID and CreatedBy=@UpdatedBy";
                // DynamicParameters seeded from value supplies PassingID, PassingDetailID,
                // UpdatedBy and UpdatedDate by name. TryoutKuPassingID is added from the route id,
                // so the body's own id value is not what selects the row.
                var parameters = new DynamicParameters(value);
                parameters.Add("TryoutKuPassingID", id);
                var statusUpdate = await Task.Run(() => cn.Execute(sql, parameters));

                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TryoutKuPassingDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Reads a target row from the Obsato database, then fills in the university name and major
        /// from the main database. The two values live in different databases, which is why two
        /// connections are opened one after the other.
        /// </summary>
        [Route("~/api/obsato/tryoutku/passing/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<TryoutKuPassingDTO>))]
        public async Task<IHttpActionResult> GetPassingTryoutById(long id)
        {

            var resp = new ApiResponse<TryoutKuPassingDTO>();
            if (id == 0)
                throw new ApiException("Bad Request");

            TryoutKuPassingDTO rslt = new TryoutKuPassingDTO();

            #region Db Obsato
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                var sql = "SELECT * FROM TryoutKuPassing where TryoutKuPassingID=@id";
                rslt = await Task.Run(() => cn.Query<TryoutKuPassingDTO>(sql, new { id = id }).FirstOrDefault());

                cn.Close();
            }
            #endregion
            #region Db DB TELVILIO
            var TELVILIOConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            using (var cn = new SqlConnection(TELVILIOConnectionString))
            {
                cn.Open();

                var sqlPassing = "SELECT NamaUniversitas FROM passing where passingID=@PassingID";
                // Looked up by PassingID alone. When no passing row exists, NamaUniversitas keeps
                // whatever the first query gave.
                var passing = await Task.Run(() => cn.Query<TryoutKuPassingDTO>(sqlPassing, new { PassingID = rslt.PassingID }).FirstOrDefault());
                if(passing != null)
                {
                    rslt.NamaUniversitas = passing.NamaUniversitas;
                }

                var sqlPassingDetail = "SELECT Jurusan FROM passingDetail where passingID=@PassingID and passingDetailID=@PassingDetailID";
                // The major needs both ids to match, so a detail id that belongs to another
                // university gives no Jurusan.
                var passingDetail = await Task.Run(() => cn.Query<TryoutKuPassingDTO>(sqlPassingDetail, new { PassingID = rslt.PassingID, PassingDetailID = rslt.PassingDetailID }).FirstOrDefault());
                if (passingDetail != null)
                {
                    rslt.Jurusan = passingDetail.Jurusan;
                }

                cn.Close();
            }
            #endregion

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<TryoutKuPassingDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Per-subject scores for one exam schedule of the current user. Jenis 3 schedules read
        /// precomputed rows from TempNilaiUjianUTBK one page at a time. Other schedules build rows
        /// from the user's finished attendance and its scores. Either way, the question count and
        /// Salah are then recomputed from the Soal table in the main database.
        /// </summary>
        [Route("~/api/obsato/hasil/paket")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<ApiResponseList<HasilTryoutDTO>>))]
        public async Task<IHttpActionResult> GetNilaiById(ApiRequestList value, [FromUri] int jadwalUjianID)
        {
            var resp = new ApiResponse<ApiResponseList<HasilTryoutDTO>>();
            if (value == null)
                throw new ApiException("Bad Request");

            var totalRecords = 0;
            var totalRecordsFiltered = 0;
            List<HasilTryoutDTO> records = new List<HasilTryoutDTO>();
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var TELVILIOConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var jadwalUjianManager = new JadwalUjianManager();
            var jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            var jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
            var paketManager = new PaketManager();
            var memberId = 2;
            var jadwal = jadwalUjianManager.GetById(jadwalUjianID, memberId);
            // The Jenis value of the schedule chooses the source. Only Jenis 3 uses the temp table
            // and the request's Skip and PageSize. All other kinds return every subject at once.
            if (jadwal.Jenis == 3) // utbk
            {
                using (var cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    var sql = "select * from TempNilaiUjianUTBK a  ";
                    sql += "WHERE a.UserID=@UserID and a.JadwalUjianID=@jadwalUjianID ";
                    // OFFSET/FETCH applies the paging. With Skip 10 and PageSize 10 the rows
                    // ranked 11 to 20 by Seq are returned. TotalRecords then counts only the rows
                    // in this page.
                    sql += " ORDER BY row_number() OVER (ORDER BY [Seq] asc)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";
                    records = await Task.Run(() => cn.Query<HasilTryoutDTO>(sql, new { UserID = current.UserID, jadwalUjianID = jadwalUjianID, Skip = value.Skip, PageSize = value.PageSize }).ToList());
                    totalRecords = (records ?? new List<HasilTryoutDTO>()).Count();
                    totalRecordsFiltered = totalRecords;
                    cn.Close();
                }
            }
            else
            {
                // Scores exist only after an attendance row with EndUjian set. A user who never
                // started, or has not finished, gets an empty list. In this branch both totals
                // keep their initial 0.
                var dataAbsen = jadwalUjianAbsensiManager.Get(jadwalUjianID, current.UserID, memberId);
                if (dataAbsen != null)
                {
                    if (dataAbsen.EndUjian != null)
                    {
                        // The absensi id is turned into a long by going through its string form,
                        // because GetByAbsensiId takes a long.
                        var nilaiUjian = jadwalUjianNilaiManager.GetByAbsensiId(long.Parse(dataAbsen.JadwalUjianAbsensiID + ""), memberId);
                        if (nilaiUjian.Count > 0)
                        {
                            var managerSertifikat = new SertifikatManager(globalConnectionString);
                            nilaiUjian.ForEach(x =>
                            {
                                var dblSkor = x.Skor ?? 0;
                                // For Jenis 13 schedules the stored Skor is replaced by a score
                                // worked out by SertifikatManager from the subject name and the
                                // number of correct answers. Other kinds use Skor, with null
                                // counted as 0.
                                if (jadwal.Jenis == 13)
                                {
                                    dblSkor = managerSertifikat.CaculateToeflBUMNObsato(x.NamaPelajaran, x.Benar);
                                }

                                // The subject package supplies the Passing threshold shown next to
                                // each score, with null treated as 0. This is one lookup per
                                // subject row.
                                var paket = paketManager.GetPaketPelajaranById(long.Parse(x.PaketPelajaranID + ""));
                                records.Add(new HasilTryoutDTO()
                                {
                                    JadwalUjianID = jadwalUjianID,
                                    Benar = x.Benar ?? 0,
                                    Salah = x.Salah ?? 0,
                                    NilaiUTBK = dblSkor,
                                    Passing = paket.Passing ?? 0,
                                    NamaPelajaran = x.NamaPelajaran,
                                    PaketPelajaranID = x.PaketPelajaranID
                                });
                            });
                        }
                    }
                }
            }
            // Each row gets its question count from Soal by PaketPelajaranID, and Salah is then
            // derived from it. Example: 40 questions and Benar 28 give JumlahSoal 40 and Salah 12,
            // whatever Salah was before.
            using (var cn = new SqlConnection(TELVILIOConnectionString))
            {
                cn.Open();
                foreach (var dt in records)
                {
                    var sqlJumlah = "SELECT SoalID FROM Soal where PaketPelajaranID=@PaketPelajaranID";
                    var jumlah = await Task.Run(() => (cn.Query<HasilTryoutDTO>(sqlJumlah, new { PaketPelajaranID = dt.PaketPelajaranID }).ToList()).Count());
                    dt.JumlahSoal = jumlah;
                    dt.Salah = dt.JumlahSoal - dt.Benar;
                }
                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<HasilTryoutDTO>()
            {
                Records = records,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<HasilTryoutDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Ranking for one id: the cached rankings for that id under member 2 are loaded first and
        /// attached to the request. ObsatoService.GetRanking then builds the records from that
        /// request synchronously.
        /// </summary>
        [Route("~/api/obsato/ranking")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<ApiResponseList<RankingDTO>>))]
        public async Task<IHttpActionResult> GetRanking(RankingRequestDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<RankingDTO>>();
            if (value == null)
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var cache = new CacheService();
            var memberId = 2;
            value.Rankings = await cache.GetRanking(value.Id, memberId);
            var records = service.GetRanking(value);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<RankingDTO>()
            {
                Records = records,
                TotalRecords = (records ?? new List<RankingDTO>()).Count(),
                TotalRecordsFiltered = (records ?? new List<RankingDTO>()).Count()
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<RankingDTO>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Dashboard summary from ObsatoService.GetDashboard, which runs synchronously inside this
        /// async action.
        /// </summary>
        [Route("~/api/obsato/dashboard")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DashboardMaxDTO>))]
        public async Task<IHttpActionResult> GetDashboard()
        {
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            ApiResponse<DashboardMaxDTO> resp = new ApiResponse<DashboardMaxDTO>
            {
                StatusCode = 200,
                Message = "Success",
                Data = service.GetDashboard()
            };
            return new IDEActionResult<ApiResponse<DashboardMaxDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Anonymous GET that calls ObsatoService.DeleteBuktiBeli and reports how many proof rows
        /// it removed in the message, for example "Success delete 5 bukti !".
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/obsato/deleteBuktiGratis")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<object>))]
        public async Task<IHttpActionResult> DeleteBuktiFree()
        {
            var resp = new ApiResponse<object>();
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            int total = service.DeleteBuktiBeli();
            resp.StatusCode = 200;
            resp.Message = "Success delete " + total + " bukti !";
            
            return new IDEActionResult<ApiResponse<object>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }
        
        /// <summary>
        /// Per-program registrant recap for the dashboard, taken directly from the service.
        /// </summary>
        [Route("~/api/obsato/dashboard/rekap-pendaftar")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<List<ViewDetailProgram>>))]
        public async Task<IHttpActionResult> GetDashboardRekapPendaftar()
        {
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            ApiResponse<List<ViewDetailProgram>> resp = new ApiResponse<List<ViewDetailProgram>>
            {
                Data = await service.GetDashboardRekapPendaftarAsync(),
                StatusCode = 200,
                Message = "Success"
            };
            return new IDEActionResult<ApiResponse<List<ViewDetailProgram>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Chart data for the current user. A missing SiswaID becomes 0 through GetValueOrDefault
        /// before it reaches the service.
        /// </summary>
        [Route("~/api/obsato/grafik")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<GrafikTryoutDto>))]
        public async Task<IHttpActionResult> GetGrafikTryout()
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString,connectionString, globalConnectionString);
            var resp = new ApiResponse<GrafikTryoutDto>
            {
                Data = service.GetGrafikTryout(current, current.SiswaID.GetValueOrDefault()),
                StatusCode = 200,
                Message = "Success"
            };
            return new IDEActionResult<ApiResponse<GrafikTryoutDto>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Purchase summary for the month and year given in the query string, for example
        /// month=3&amp;year=2024, produced by the service.
        /// </summary>
        [Route("~/api/obsato/sum-pembelian")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<DashboardMaxDTO>))]
        public async Task<IHttpActionResult> GetSummaryPembelian([FromUri]int month, [FromUri]int year)
        {
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var resp = new ApiResponse<SummaryPembelianDTO>();
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = await service.GetSummaryPembelian(month, year);
            return new IDEActionResult<ApiResponse<SummaryPembelianDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Resets a student's work on a purchase, optionally including what deleteKantong controls
        /// in the service. The HTTP status is always 200, and failure shows only as body StatusCode
        /// 1001 with a message, so callers must check the body.
        /// </summary>
        [Route("~/api/obsato/reset-pengerjaan")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetPengerjaanSiswa([FromUri]int id, [FromUri] int paketProgramBeliID, [FromUri]bool deleteKantong)
        {
            var resp = new ApiResponse<string>();
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var respReset = await service.ResetPengerjaan(id, paketProgramBeliID, deleteKantong);
            if(respReset == true)
            {
                resp.StatusCode = 200;
            }
            else
            {
                resp.StatusCode = 1001;
                resp.Message = "Data pengerjaan gagal direset !!!";
            }
            return new IDEActionResult<ApiResponse<string>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Same reset keyed by an attendance id and the caller's MemberID. A false result is
        /// reported with body code 1001 and HTTP 200.
        /// </summary>
        [Route("~/api/obsato/reset-pengerjaan-by-absen/{id}")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetPengerjaanSiswaByAbsen(int id)
        {
            var resp = new ApiResponse<string>();
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var respReset = await service.ResetPengerjaanByAbsenId(id, current.MemberID);
            if (respReset == true)
            {
                resp.StatusCode = 200;
            }
            else
            {
                resp.StatusCode = 1001;
                resp.Message = "Data pengerjaan gagal direset !!!";
            }
            return new IDEActionResult<ApiResponse<string>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        #region Promo
        /// <summary>
        /// GET and POST promo lists both go through GetPromo, so the two routes return the same
        /// page for the same paging request.
        /// </summary>
        [Route("~/api/obsato/promo")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<ApiResponseList<PromoView>>))]
        public async Task<IHttpActionResult> GetPromoMethodGET([FromUri]ApiRequestList value)
        {
            return await GetPromo(value);
        }

        [Route("~/api/obsato/promo-post")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<ApiResponseList<PromoView>>))]
        public async Task<IHttpActionResult> GetPromoMethodPost([FromBody] ApiRequestList value)
        {
            return await GetPromo(value);
        }


        /// <summary>
        /// Builds the promo page for the current user from ObsatoService.GetPromoListAsync and
        /// always answers HTTP 200.
        /// </summary>
        private async Task<IHttpActionResult> GetPromo(ApiRequestList value)
        {
            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            var resp = new ApiResponse<ApiResponseList<PromoView>>
            {
                StatusCode = 200,
                Message = "Success",
                Data = await service.GetPromoListAsync(value, current)
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<PromoView>>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Creates a promo. The creator and UTC creation time are stamped onto value.Promo before
        /// it is saved, and a missing or 0 StatusID defaults to 1, so a new promo never reaches the
        /// service without a status.
        /// </summary>
        [Route("~/api/obsato/promo")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PromoCreate>))]
        public async Task<IHttpActionResult> CreatePromo([FromBody] PromoCreate value)
        {
            var resp = new ApiResponse<PromoCreate>();
            if (value == null)
                throw new ApiException("Bad Request");

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            value.Promo.CreatedBy = current.UserID;
            value.Promo.CreatedDate = DateTimeExtension.GetUTC();
            if (value.Promo.StatusID == null || value.Promo.StatusID == 0)
            {
                value.Promo.StatusID = 1;
            }

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            await service.CreatePromoAsync(value);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PromoCreate>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Updates a promo with the current user and a UTC time stamped as the updater. The
        /// service's int? result is not inspected, so the reply is "Success" whatever it returns.
        /// </summary>
        [Route("~/api/obsato/promo")]
        [HttpPut]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PromoUpdate>))]
        public async Task<IHttpActionResult> UpdatePromo([FromBody] PromoUpdate value)
        {
            var resp = new ApiResponse<PromoUpdate>();
            var dto = new UserDTO();
            if (value == null)
                throw new ApiException("Bad Request");

            var current = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            value.Promo.UpdatedBy = current.UserID;
            value.Promo.UpdatedDate = DateTimeExtension.GetUTC();
            int? editStatus = await service.UpdatePromoAsync(value);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PromoUpdate>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Deletes a promo by id through the service and replies "Success" without looking at the
        /// returned count.
        /// </summary>
        [Route("~/api/obsato/promo")]
        [HttpDelete]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> DeletePromo(int id)
        {
            var resp = new ApiResponse<string>();
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            int? delete = await service.DeletePromoAsync(id);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<string>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// One promo by id. An id of 0 is rejected, and an unknown id gives Data null with HTTP
        /// 200.
        /// </summary>
        [Route("~/api/obsato/promo/{id}")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<PromoView>))]
        public async Task<IHttpActionResult> GetPromoById(int id)
        {
            var resp = new ApiResponse<PromoView>();
            if (id == 0)
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            PromoView rslt = await service.GetPromoAsync(id);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<PromoView>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Checks a promo code against package id, package type and the previous package price. The
        /// service returns the matching promo as a PromoUsingView. An empty or missing code is
        /// rejected before the service is called.
        /// </summary>
        [Route("~/api/obsato/promo/kode")]
        [HttpGet]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<Promo>))]
        public async Task<IHttpActionResult> GetPromoByKode([FromUri]string kode, [FromUri]int id, [FromUri]int jenis, [FromUri]int hargaPaketSebelumnya)
        {
            var resp = new ApiResponse<Promo>();
            if (string.IsNullOrEmpty(kode))
                throw new ApiException("Bad Request");

            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);
            PromoUsingView rslt = await service.GetPromoAsync(kode, id, jenis, hargaPaketSebelumnya);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<Promo>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        #endregion

        /// <summary>
        /// Midtrans status callback, matched to purchases by OrderTransaction. StatusTransaction is
        /// always overwritten with the callback's StatusCode. Only a code of 200 also moves the
        /// purchases to status 3 and creates their proof through the service.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/obsato/midtrans/status")]
        [HttpPost]
        [System.Web.Http.Description.ResponseType(typeof(ApiResponse<ApiResponseList<PaketProgramBeliDTO>>))]
        public async Task<IHttpActionResult> UpdateMidtransStatus([FromBody] UpdatePaketProgramBeliDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (value.OrderId == null)
                throw new ApiException("Bad Request");

            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var mainDbConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new ObsatoService(mainDbConnectionString, connectionString, globalConnectionString);

            using (var cn = new SqlConnection(connectionString))
            {
                cn.Open();
                // No user is known in a callback, so the fixed id 99 is recorded as the updater.
                value.UpdatedBy = 99;
                value.UpdatedDate = DateTimeExtension.GetUTC();
                // The transaction status is written first and unconditionally. Pending or failed
                // codes such as 201 are kept on the row even though the purchase status does not
                // change.
                var sql = "Update PaketProgramBeli Set StatusTransaction=@StatusCode,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where OrderTransaction=@OrderId";
                var exec = cn.Execute(sql, value);

                if (value.StatusCode == 200)
                {
                    value.StatusID = 3;
                    // Every purchase row sharing this OrderTransaction gets status 3.
                    // CreateBuktiByOrderId then adds the matching proof from the order id.
                    string sql3 = "Update PaketProgramBeli Set StatusID=@StatusID where OrderTransaction=@OrderId";
                    cn.Execute(sql3, value);

                    await service.CreateBuktiByOrderId(value.OrderId);
                }

                cn.Close();

                resp.StatusCode = 200;
                resp.Message = "Success";
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(this.Request, resp, System.Net.HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Bulk-adds purchases of a package through BeliManager.InjectPaketProgram. The returned
        /// count appears in the message, for example "Success inject 12 data.".
        /// </summary>
        [Route("~/api/obsato/inject-paket-program")]
        [HttpPost]
        public async Task<IHttpActionResult> InjectPaketProgram([FromBody] InjectPaketProgramBeliDTO value)
        {

            if (value == null)
                throw new ApiException("Bad Request");

            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new BeliManager(connectionString);
            int total = await manager.InjectPaketProgram(value, CustomAuthorize.GetCurrentUser(this.ActionContext));
            var resp = new ApiResponse<string>();
            resp.StatusCode = 200;
            resp.Message = string.Format("Success inject {0} data.", total);
            return new IDEActionResult<ApiResponse<string>>(this.Request, resp, System.Net.HttpStatusCode.OK);
        }

        #region Private Function
        /// <summary>
        /// Maps a purchase status and package end date to a label and a CSS class. The end date
        /// wins: a Pending purchase whose TanggalSelesai is earlier than the current UTC time shows
        /// "Telah Berakhir" with label-success. A status matching none of the four enum values
        /// falls back to "None" with label-danger.
        /// </summary>
        private void SetStatusPaketBeli(int StatusID, DateTime tanggalSelesai, out string StatusName, out string StatusStyle)
        {
            // TanggalSelesai is compared with DateTimeExtension.GetUTC(), the same clock used for
            // the stamps in this controller.
            if (tanggalSelesai < DateTimeExtension.GetUTC())
            {
                StatusName = "Telah Berakhir";
                StatusStyle = "label-success";
            }
            else if (StatusID == (int)StatusPaketProgramBeliEnum.Pending)
            {
                StatusName = "Belum Bayar";
                StatusStyle = "label-danger";
            }
            else if (StatusID == (int)StatusPaketProgramBeliEnum.WaitingForConf)
            {
                StatusName = "Menunggu Konfirmasi";
                StatusStyle = "label-warning";
            }
            else if (StatusID == (int)StatusPaketProgramBeliEnum.Active)
            {
                StatusName = "Ready";
                StatusStyle = "label-info";
            }
            else if (StatusID == (int)StatusPaketProgramBeliEnum.UnActive)
            {
                StatusName = "Dibatalkan";
                StatusStyle = "label-danger";
            }
            else
            {
                StatusName = "None";
                StatusStyle = "label-danger";
            }
        }

        private string SetFilter(ApiRequestList value)
        {
            string filter = string.Empty;
            return filter;
        }
        /// <summary>
        /// Creates a Midtrans transaction for a priced purchase and copies the order id, token and
        /// status 201 onto it. A Harga of 0 or less returns the object untouched. A Midtrans error
        /// throws ApplicationException with the first error message, so GetBeliV2 stores nothing
        /// for that request.
        /// </summary>
        private async Task<PaketProgramBeliDTO> CreateMidtrans(PaketProgramBeliDTO paketProgramBeli, CurrentUser currentUser)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["ObsatoConnection"].ConnectionString;
            var manager = new PaketProgramManager(connectionString);
            var siswaManager = new SiswaManager();
            NotificationService notificationService = new NotificationService();
            var memberId = 2;
            if (paketProgramBeli.Harga > 0)
            {
                // The order id joins the UTC month and day, not zero-padded, with the Unix
                // seconds. On 7 March at 1700000000 seconds it is "MAX37-1700000000". The
                // timestamp part is what separates, for example, January 12 from November 2, since
                // both give "MAX112".
                var dateTs = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                var month = DateTime.UtcNow.Month;
                var day = DateTime.UtcNow.Day;
                var orderId = string.Format("MAX{0}{1}-{2}", month, day, dateTs);
                List<ItemDetails> itemDetails = new List<ItemDetails>();
                // The package is loaded only to put its name on the single line item. Quantity 1
                // at the purchase's Harga makes the item total equal GrossAmount.
                var paketPelajaran = await manager.GetById(paketProgramBeli.PaketProgramID);

                // The student record supplies the customer email. When no student is found,
                // current?.Email sends a null email instead of throwing.
                var current = siswaManager.GetByUsername(currentUser.UserName, currentUser.MemberID);
                itemDetails.Add(new ItemDetails()
                {
                    Name = paketPelajaran.Nama,
                    Brand = "MAX",
                    MerchantName = "Obsato",
                    Quantity = 1,
                    Price = paketProgramBeli.Harga
                });

                var midtrans = await notificationService.MidtransSendAsync(memberId, new MidtransTransaction()
                {
                    TransactionDetails = new TransactionDetails()
                    {
                        OrderId = orderId,
                        GrossAmount = paketProgramBeli.Harga
                    },
                    ItemDetails = itemDetails,
                    CustomerDetails = new CustomerDetails()
                    {
                        FirstName = currentUser.UserName,
                        Email = current?.Email
                    }
                });

                // A null ErrorMessages list is treated as success. Status 201 is stored as the
                // initial transaction status until the Midtrans callback overwrites it.
                if (midtrans.ErrorMessages == null)
                {
                    paketProgramBeli.OrderTransaction = orderId;
                    paketProgramBeli.TokenTransaction = midtrans.Token;
                    paketProgramBeli.StatusTransaction = 201;
                    paketProgramBeli.UpdatedBy = currentUser.UserID;
                }
                else
                {
                    throw new ApplicationException(midtrans.ErrorMessages[0].ToString());
                }
            }

            return paketProgramBeli;
        }

        #endregion
    }
}
