/*
 * Exposes the authenticated web API under api/global for registration and token confirmation,
 * study package listing and maintenance, package purchases with proof upload, payment-gateway
 * callbacks, promos, tags, mentors, dashboards, resets, leaderboards and certificates. Each action
 * reads connection strings from configuration, builds a fresh GlobalService or manager for that
 * request only, and returns the result through IDEActionResult inside an ApiResponse envelope.
 * Many actions return HTTP 200 even when the envelope's StatusCode reports failure, so clients
 * must read the body code. One piece of state spans requests: the Redis cache of active packages
 * per member. The list actions read it, and the package create, update and delete actions remove
 * it.
 */
using TELVILIO.Addon.Global;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Addon.Global.Model;
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers.Addons
{
    /// <summary>
    /// Every action requires an authenticated caller unless it carries AllowAnonymous. The
    /// anonymous actions are the three registration routes, confirmation, the siswa package list,
    /// the Mandiri, Midtrans, BNI and BSI callbacks, and bukti deletion. Actions read the caller
    /// through CustomAuthorize.GetCurrentUser and use its MemberID, UserID and SiswaID to scope
    /// their data.
    /// </summary>
    [Authorize]
    public class GlobalController : ApiController
    {

        /// <summary>
        /// Registers an applicant through CreatePendaftarAsync with the flag pair (true, false). A
        /// null body is refused. The envelope's own StatusCode decides the HTTP status: 200 stays
        /// 200, and anything else becomes 500. The service's body is sent back unchanged, so the
        /// client still receives its message.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/daftar")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> Daftar([FromBody] DaftarDTO value)
        {
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            // These three connection strings are looked up by name on every request. A missing
            // entry makes the indexer return null, so reading ConnectionString throws before any
            // work starts.
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            // GlobalService always receives the three strings in the order telvilio, global,
            // kantong, even where an action declares the variables in another order.
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            ApiResponse<DaftarDTO> resp = await service.CreatePendaftarAsync(value, true, false);
            // For example, if the service answers with body StatusCode 409, the client gets HTTP
            // 500 carrying that same 409 body.
            if (resp.StatusCode == 200)
            {
                return new IDEActionResult<ApiResponse<DaftarDTO>>(Request, resp, (HttpStatusCode)200); //Response
            }
            else
            {
                return new IDEActionResult<ApiResponse<DaftarDTO>>(Request, resp, (HttpStatusCode)500); //Response
            }
        }

        /// <summary>
        /// Same registration call as Daftar, but with the flag pair (false, false). The result is
        /// always sent as HTTP 200, so a failed registration is visible only through the body's
        /// StatusCode.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/daftarwithconfirm")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> DaftarWithConfirm([FromBody] DaftarDTO value)
        {
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            ApiResponse<DaftarDTO> resp = await service.CreatePendaftarAsync(value, false, false);
            return new IDEActionResult<ApiResponse<DaftarDTO>>(Request, resp, (HttpStatusCode)200); //Response

        }

        /// <summary>
        /// Differs from DaftarWithConfirm only in the third argument (true) passed to
        /// CreatePendaftarAsync. It likewise always answers with HTTP 200.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/daftar-with-confirm-wa")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> DaftarConfirmWa([FromBody] DaftarDTO value)
        {
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            ApiResponse<DaftarDTO> resp = await service.CreatePendaftarAsync(value, false, true);
            return new IDEActionResult<ApiResponse<DaftarDTO>>(Request, resp, (HttpStatusCode)200); //Response

        }

        /// <summary>
        /// Confirms a registration token for a member. The service returns a bare int code rather
        /// than a response object, and this action turns that code into an envelope without Data.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/konfirmasi")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PendaftarDTO>))]
        public async Task<IHttpActionResult> KonfirmasiPost([FromBody] PendaftarDTO value)
        {
            // The envelope is created before the null check so that both outcome branches below
            // can fill it. Data is never set, so the body carries only a code and a message.
            var resp = new ApiResponse<PendaftarDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            // Token, MemberID and UseWhatsappNumber all come straight from the posted body. The
            // caller is anonymous, so no CurrentUser scopes this call.
            int statCode =
                await service.Konfirmasi(value.Token, value.MemberID, value.UseWhatsappNumber);
            // Any code other than 200 is copied into the body and answered with HTTP 500. Codes
            // 1005 and 1006 get fixed messages. Any other code, such as 1001, leaves Message at
            // its default value.
            if (statCode != 200)
            {
                resp.StatusCode = statCode;
                if (statCode == 1005)
                {
                    resp.Message = "Token telah terkonfirmasi.";
                }
                else if (statCode == 1006)
                {
                    resp.Message = "Data tidak ditemukan.";
                }
                return new IDEActionResult<ApiResponse<PendaftarDTO>>(Request, resp, (HttpStatusCode)500); //Response
            }
            else
            {
                resp.StatusCode = 200;
                resp.Message = "Success";
                return new IDEActionResult<ApiResponse<PendaftarDTO>>(Request, resp, (HttpStatusCode)200); //Response
            }
        }

        /// <summary>
        /// The POST and GET routes share GetPaketProgram, so the same ApiRequestCustom filter can
        /// arrive either as a JSON body or as query-string fields. Both routes produce identical
        /// results.
        /// </summary>
        [Route("~/api/global/paket-program-post")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketProgramMethodPost([FromBody] ApiRequestCustom value)
        {
            IHttpActionResult hasil = await this.GetPaketProgram(value);
            return hasil;
        }

        [Route("~/api/global/paket-program")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketProgramMethodGET([FromUri] ApiRequestCustom value)
        {
            IHttpActionResult hasil = await this.GetPaketProgram(value);
            return hasil;
        }

        /// <summary>
        /// Lists packages with all three selector flags false. It is the only list variant that
        /// forwards value.Tipe as the sixth GetPage argument; the other variants pass 0.
        /// </summary>
        [Route("~/api/global/paket-all-post")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketAllMethodPost([FromBody] ApiRequestCustom value)
        {
            // The caller's MemberID keys the Redis cache entry read below. The same key is deleted
            // by the package write actions.
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            // This placeholder list is always replaced by one of the two GetPage branches.
            ApiResponseList<PaketProgramView> response = new ApiResponseList<PaketProgramView>();

            // Convert.ToBoolean turns a missing UsingRedis setting (null) into false, and accepts
            // "true" or "True" as true. Any other text throws FormatException and fails the
            // request.
            bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (usingRedis)
            {
                RedisService redisService = new RedisService();
                // The member's cached active-package data is fetched first and handed to GetPage
                // together with the flag, so the manager can work from the cache.
                // CreatePaketProgram, UpdatePaketProgram and Delete remove this entry after they
                // write, which keeps the cached list in step with changes.
                var getCache = await redisService.GetCachePaketProgramAktiv(currentUser.MemberID);

                response = await manager.GetPage(value, currentUser, false,false,false, value.Tipe, usingRedis, getCache);
            }
            else
            {
                // With Redis off, GetPage gets false and a null cache, so it must query the
                // database itself.
                response = await manager.GetPage(value, currentUser, false, false,false, value.Tipe, false, null);

            }

            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = response
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Returns the manager's dashboard package list as is. The body code is always 200; only an
        /// exception from GetDashboardPaket changes the outcome.
        /// </summary>
        [Route("~/api/global/dashboard/paket")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetDashboardPaket([FromBody] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);
            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetDashboardPaket(value, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Returns the manager's paged TagView results for the caller. Any scoping by member
        /// happens inside GetLatihan, which receives the full CurrentUser.
        /// </summary>
        [Route("~/api/global/latihan")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetLatihan([FromBody] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);
            var resp = new ApiResponse<ApiResponseList<TagView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetLatihan(value, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<TagView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Unlike most by-id routes in this controller, an id of 0 is not rejected here, so
        /// handling it is left to GetLatihanDetail.
        /// </summary>
        [Route("~/api/global/latihan/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TagView>))]
        public async Task<IHttpActionResult> GetLatihanDetail(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);
            var resp = new ApiResponse<TagView>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetLatihanDetail(id, currentUser)
            };

            return new IDEActionResult<ApiResponse<TagView>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Both ids come from route segments, for example latihan/folder/12/3. The result is a
        /// plain List rather than a paged ApiResponseList, so it carries no totals.
        /// </summary>
        [Route("~/api/global/latihan/folder/{id}/{folderid}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetFolderLatihan(int id, int folderid)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);
            var resp = new ApiResponse<List<TagView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetFolderLatihan(id, folderid, currentUser)
            };

            return new IDEActionResult<ApiResponse<List<TagView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Uses the two-argument GetPage overload. It bypasses the Redis cache and the selector
        /// flags that the other package list routes pass.
        /// </summary>
        [Route("~/api/global/master-paket-program")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetMasterPaketProgram([FromBody] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);
            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetPage(value, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Video-package variant: only the second GetPage flag is true, and Tipe is fixed at 0.
        /// Otherwise the cache handling matches GetPaketAllMethodPost.
        /// </summary>
        [Route("~/api/global/paket-video-post")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketVideoPost([FromBody] ApiRequestCustom value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            ApiResponseList<PaketProgramView> response = new ApiResponseList<PaketProgramView>();

            bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (usingRedis)
            {
                RedisService redisService = new RedisService();
                var getCache = await redisService.GetCachePaketProgramAktiv(currentUser.MemberID);

                // When Redis is enabled, the cached member data is passed along so GetPage can use
                // it instead of a fresh query.
                response = await manager.GetPage(value, currentUser, false, true, false, 0, usingRedis, getCache);
            }
            else
            {
                response = await manager.GetPage(value, currentUser, false, true, false, 0, false, null);
            }

            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = response
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Online-class variant: only the third GetPage flag is true, and Tipe is fixed at 0.
        /// </summary>
        [Route("~/api/global/paket-kelas-online-post")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPaketKelasOnlinePost([FromBody] ApiRequestCustom value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            ApiResponseList<PaketProgramView> response = new ApiResponseList<PaketProgramView>();

            bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (usingRedis)
            {
                RedisService redisService = new RedisService();
                var getCache = await redisService.GetCachePaketProgramAktiv(currentUser.MemberID);

                // Same cached path as the video variant; only the flag position differs.
                response = await manager.GetPage(value, currentUser, false, false, true, 0, usingRedis, getCache);
            }
            else
            {
                response = await manager.GetPage(value, currentUser, false, false, true, 0, false, null);
            }

            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = response
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Records a payment proof for an existing purchase and moves the purchase's status.
        /// StatusID starts at 2 and may be raised to 3 by the Jenis/AllowApprove rule or by the
        /// free-package rules. The proof row is then inserted and the purchase row updated. Status
        /// 3 creates or updates the buyer's TryoutKu through the service, and purchases with Jenis
        /// 2 or 3 send a Telegram notice to the member. If no purchase matches the posted id,
        /// nothing is written and 200 is still returned.
        /// </summary>
        [Route("~/api/global/paket-program/bukti")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> UploadBuktiTransasksi([FromBody] PaketProgramBeliBuktiDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliBuktiDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            // Variables are declared in a different order here, but they are passed to
            // GlobalService in the usual telvilio, global, kantong order.
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
        
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            // These helpers are created up front, but SiswaManager, CacheService and
            // NotificationService are used only after the purchase row is found.
            SiswaManager siswaManager = new SiswaManager();
            CacheService cacheSvc = new CacheService();
            NotificationService ns = new NotificationService();
            var daftarResiManager = new DaftarResiManager(globConnString);

            // Every statement below runs on this one Global connection without a transaction, so
            // each insert and update commits on its own.
            using (SqlConnection conn = new SqlConnection(globConnString))
            {
                conn.Open();

                // The server fills the audit fields and MemberID from the signed-in user and the
                // UTC clock, overwriting whatever the client sent. StatusID is reset to 2 and only
                // the checks below can raise it.
                var time = DateTimeExtension.GetUTC();
                var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
                value.CreatedBy = currentUser.UserID;
                value.CreatedDate = time;
                value.MemberID = currentUser.MemberID;
                value.StatusID = 2;


                //kalau paket Premium status langsung ke lunas, beli di admin
                var queryS = $@"select * from PaketProgramBeli pp where pp.PaketProgramBeliID=@PaketProgramBeliID";
                // Dapper binds @PaketProgramBeliID from the DTO property of the same name. If no
                // row matches, ppbeli is null and the whole block below is skipped.
                var ppbeli = conn.QueryFirstOrDefault<PaketProgramBeli>(queryS, value);
                if (ppbeli!=null)
                {
                    // A Jenis 1 purchase reaches status 3 only if the client sent AllowApprove as
                    // true. GetValueOrDefault treats a missing AllowApprove as false.
                    if (ppbeli.Jenis == 1)
                    {
                        if (value.AllowApprove.GetValueOrDefault())
                        {
                            value.StatusID = 3;
                        }
                    }

                    //Kalau paket status langsung 3 lunas, jika pakcket autoapprovepremium dan gratis
                    var getp =await conn.GetAsync<PaketProgram>(ppbeli.PaketProgramID);

                    // The price check does not depend on Jenis, and it can only raise the status.
                    // Example: a Jenis 1 purchase at price 0 with AllowApprove true is already 3,
                    // and stays 3 even if Issued returns false. The same purchase without
                    // AllowApprove stays 2 unless AutoApprovePremium or Issued succeeds.
                    if (ppbeli.Harga == 0)
                    {
                        if (getp.AutoApprovePremium.GetValueOrDefault())
                        {
                            value.StatusID = 3;
                        }
                        else
                        {
                            // Only free packages without AutoApprovePremium reach Issued. It
                            // receives the purchase id, the AtasNama from the request, the package
                            // id and the user, and a true result promotes the purchase to 3.
                            var daftarResi = await daftarResiManager.Issued(ppbeli.PaketProgramBeliID, value.AtasNama, getp.PaketProgramID, currentUser);
                            if (daftarResi)
                            {
                                value.StatusID = 3;
                            }
                        }
                    }

                    // The proof insert has to come before the read-back query further down,
                    // because that query inner-joins paketprogramBeliBukti and would find no row
                    // without it.
                    var query = $@"insert into paketprogramBeliBukti (paketProgramBeliID,atasNama,UrlImage1,UrlImage2,UrlImage3,MemberID,CreatedBy,CreatedDate) ";
                    query += $@" values (@PaketProgramBeliID,@AtasNama,@UrlImage1,@UrlImage2,@UrlImage3,@MemberID,@CreatedBy,@CreatedDate)";

                    conn.Execute(query, value);

                    // Writes the status decided above onto the purchase, matched by
                    // PaketProgramBeliID from the request.
                    var query2 = $@"update paketProgramBeli set StatusID=@StatusID,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where PaketProgramBeliID=@PaketProgramBeliID";

                    conn.Execute(query2, value);


                    // ppbeli was read before the update, so the object passed to
                    // CreateUpdateTryoutKu still carries the purchase's previous StatusID.
                    if (value.StatusID==3)
                    {
                       await service.CreateUpdateTryoutKu(ppbeli,currentUser);
                    }

                    var qr = $@"SELECT pp.Nama as NamaPaket,ppb.Harga,ppbb.AtasNama FROM PaketProgram pp inner join  paketProgramBeli ppb on pp.paketProgramID=ppb.paketProgramID inner join paketprogramBeliBukti ppbb on ppb.paketProgramBeliID=ppbb.paketProgramBeliID where ppb.PaketProgramBeliID=@PaketProgramBeliID";
                    // If the purchase has several proof rows, the join returns several rows and
                    // QueryFirstOrDefault keeps whichever comes first.
                    var pprogramBeli = conn.QueryFirstOrDefault<PaketProgramBeliBuktiDTO>(qr, value);
                    // The student's name is looked up on every matched purchase, even when no
                    // notice is sent. GetByUsername is scoped by both the user name and MemberID.
                    var siswaNama = siswaManager.GetByUsername(currentUser.UserName, currentUser.MemberID).Nama;
                    // Example notice for price 150000: "Pembelian : Paket A", a newline, "Harga :
                    // Rp.150000 - Atas Nama : X", a newline, then "Nama  : Y". The message goes to
                    // the member whose Kode comes from the cache.
                    if (ppbeli.Jenis == 2 || ppbeli.Jenis == 3)
                    {
                       var member= await cacheSvc.GetCacheMemberByID(currentUser.MemberID);
                       var msg = string.Format("Pembelian : {0} \nHarga : Rp.{1} - Atas Nama : {2} \nNama  : {3}", pprogramBeli.NamaPaket, pprogramBeli.Harga, pprogramBeli.AtasNama, siswaNama);

                        // The returned task is not awaited, so the HTTP response does not wait for
                        // the Telegram send to finish.
                        ns.TelegramSendMemberAsync(member.Kode, msg);
                    }
                }
                conn.Close();
            }


            // The response echoes the request DTO with the server-filled fields and the computed
            // StatusID, so the client can see whether the purchase reached 3.
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = value;
            return new IDEActionResult<ApiResponse<PaketProgramBeliBuktiDTO>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Shared body for the paket-program GET and POST routes. It sets the first GetPage flag,
        /// while paket-all, video and kelas-online set none, the second and the third flag
        /// respectively. Like those variants, it passes the member's Redis cache only when
        /// UsingRedis is on.
        /// </summary>
        private async Task<IHttpActionResult> GetPaketProgram(ApiRequestCustom value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            ApiResponseList<PaketProgramView> response = new ApiResponseList<PaketProgramView>();

            bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (usingRedis)
            {
                RedisService redisService = new RedisService();
                var getCache = await redisService.GetCachePaketProgramAktiv(currentUser.MemberID);

                response = await manager.GetPage(value, currentUser,true,false,false,0,usingRedis,getCache);
            }
            else
            {
                response = await manager.GetPage(value, currentUser, true,false,false,0,false,null);

            }

            var resp = new ApiResponse<ApiResponseList<PaketProgramView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = response
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

       

        /// <summary>
        /// Returns the service's package list for the siswa view. The body code is always 200, and
        /// paging or filtering is whatever GetPaketProgramListForSiswaAsync applies to the
        /// ApiRequestList.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/paket-program-for-siswa")]
        [HttpPost]
        public async Task<IHttpActionResult> GetPaketProgramForSiswa(ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var response = new ApiResponse<ApiResponseList<PaketProgramView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await service.GetPaketProgramListForSiswaAsync(value, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PaketProgramView>>>(Request, response, (HttpStatusCode)200); //Response
        }

        [Route("~/api/global/paket-program-for-siswa/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketProgramView>))]
        public async Task<IHttpActionResult> GetPaketProgramForSiswaById(int id,[FromUri]ApiRequestList apiRequestList)
        {
            var resp = new ApiResponse<PaketProgramView>();
            // An id of 0 is refused before any lookup. Other values go straight to the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            NotificationService ns = new NotificationService();

            var manager = new PaketProgramManager(globConnString);
            // IncSummaryPaket from the query string tells the manager whether to include package
            // summary data.
            var rslt = await manager.GetPaketProgramForSiswaAsync(id, currentUser, apiRequestList.IncSummaryPaket);


            //jika paket belum paid, pengecekan ke status terakhir dari midtrans
            if (rslt != null && rslt.PaketProgramBeli != null && rslt.PaketProgramBeli.OrderTransaction != null)
            {
                // When the purchase already has a Midtrans order id, the current gateway status is
                // fetched live on each request and attached to the view, so callers see the
                // gateway's state rather than only the stored status.
                rslt.PaketProgramBeli.MidtransResponse = await  ns.MidtransStatusAsync(currentUser.MemberID, rslt.PaketProgramBeli.OrderTransaction);
            }

            if (rslt != null)
            {
                // GetDetailPaketCount works on a list of ids. Wrapping the single id and taking
                // FirstOrDefault leaves PaketSummary null when no count row comes back.
                rslt.PaketSummary = service.GetDetailPaketCount(new List<int> { id }).FirstOrDefault();
            }

            if (rslt != null && apiRequestList.IncKuotaReserved)
            {
                // The reserved quota costs an extra service call, so it is computed only when the
                // caller sets IncKuotaReserved.
                rslt.KuotaReserved = service.GetKuotaReseved(id,currentUser);
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;

            return new IDEActionResult<ApiResponse<PaketProgramView>>(Request, resp, (HttpStatusCode)200); //Response
        }



        /// <summary>
        /// Creates a package, then drops the member's active-package cache so the next list request
        /// rebuilds it. If Create throws, the cache is left untouched.
        /// </summary>
        [Route("~/api/global/paket-program")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PaketProgram>))]
        public async Task<IHttpActionResult> CreatePaketProgram([FromBody] PaketProgram value)
        {
            var resp = new ApiResponse<PaketProgram>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            RedisService redisService = new RedisService();

            await manager.Create(value, currentUser);

            // The cache delete runs whether or not UsingRedis is enabled, and it is not awaited
            // for a result.
            redisService.DeleteCachePaketProgramAktiv(currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgram>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// The route has no {id} segment, so id is bound from the query string, as in PUT
        /// api/global/paket-program?id=5. The cache is cleared after the update for the same reason
        /// as in create.
        /// </summary>
        [Route("~/api/global/paket-program")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketProgramUpdate>))]
        public async Task<IHttpActionResult> UpdatePaketProgram(int id, [FromBody] PaketProgramUpdate value)
        {
            var resp = new ApiResponse<PaketProgramUpdate>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }


            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            RedisService redisService = new RedisService();

            await manager.Update(id, value, currentUser);

            redisService.DeleteCachePaketProgramAktiv(currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramUpdate>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Delete takes id from the query string and refuses 0. The current user is resolved twice
        /// from the same action context, which returns the same caller both times.
        /// </summary>
        [Route("~/api/global/paket-program")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> Delete(int id)
        {
            var resp = new ApiResponse<PaketProgramDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext); 
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            RedisService redisService = new RedisService();

            await manager.Delete(id, CustomAuthorize.GetCurrentUser(this.ActionContext));

            redisService.DeleteCachePaketProgramAktiv(currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramDTO>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Returns one package by id for the current user. An id of 0 is refused, and a missing
        /// package yields null Data with status 200.
        /// </summary>
        [Route("~/api/global/paket-program/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketProgramView>))]
        public async Task<IHttpActionResult> GetById(int id)
        {
            var resp = new ApiResponse<PaketProgramView>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }


            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);

            var rslt = await manager.GetById(id, CustomAuthorize.GetCurrentUser(this.ActionContext));

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;

            return new IDEActionResult<ApiResponse<PaketProgramView>>(Request, resp, (HttpStatusCode)200); //Response
        }


        /// <summary>
        /// Starts a package purchase. As in Daftar, only a body StatusCode of 200 gives HTTP 200;
        /// any other code is sent with HTTP 500 and the service's body unchanged.
        /// </summary>
        [Route("~/api/global/paket-program/beli")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> Beli([FromBody] PaketProgramBeliDTO value)
        {
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            ApiResponse<PaketProgramBeliDTO> resp = await service.CreatePaketProgramBeli(value, CustomAuthorize.GetCurrentUser(this.ActionContext));
            if (resp.StatusCode == 200)
            {
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)200); //Response
            }
            else
            {
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)500); //Response
            }
        }

        /// <summary>
        /// Reads a purchase through the service without touching Midtrans. GetBeliV2 is the variant
        /// that also creates a payment token.
        /// </summary>
        [Route("~/api/global/paket-program/beli/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> GetBeli(long id)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var rslt = await service.GetPaketProgramBeli(id, CustomAuthorize.GetCurrentUser(this.ActionContext));


            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)200); //Response
        }

       
        /// <summary>
        /// Reads a purchase and, if it still needs online payment, creates a Midtrans transaction
        /// and saves its token. After the token is stored, later calls skip the gateway and return
        /// the same token.
        /// </summary>
        [Route("~/api/global/v2/paket-program/beli/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> GetBeliV2(long id)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            using (SqlConnection conn = new SqlConnection(globConnString))
            {
                conn.Open();
                // The left join keeps the purchase even if its package row is gone, in which case
                // nama comes back null.
                var query = $@"SELECT pb.*,p.nama FROM PaketProgramBeli pb left join PaketProgram p on pb.paketProgramID=p.paketProgramID where pb.PaketProgramBeliID=@id ";
                var paketProgramBeli = conn.QueryFirstOrDefault<PaketProgramBeliDTO>(query, new { id });
                // A token is created only when MetodeBayar is 0, StatusID is 1 and no token exists
                // yet. Example: the first call stores a token, and a second call finds
                // TokenTransaction set and returns the purchase unchanged.
                if (paketProgramBeli.MetodeBayar == 0 && paketProgramBeli.StatusID == 1 && string.IsNullOrEmpty(paketProgramBeli.TokenTransaction))
                {
                    // CreateMidtrans only fills fields in memory. UpdateTokenPaketProgram must
                    // follow it to persist them, otherwise the next call would create another
                    // gateway transaction. For a price of 0, CreateMidtrans changes nothing, but
                    // the update is still called.
                    paketProgramBeli = await CreateMidtrans(paketProgramBeli, currentUser);
                    await service.UpdateTokenPaketProgram(paketProgramBeli, currentUser);
                }

                resp.Data = paketProgramBeli;
                conn.Close();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Anonymous callback that marks every purchase carrying the given OrderTransaction as
        /// status 3. It records UpdatedBy 99 and the UTC time, then has the service create the
        /// proof record labelled "mandiri".
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/flagging/mandiri-va")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> FlaggingViaMandiriVa([FromBody] UpdatePaketProgramBeliDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (value.OrderId == null)
            {
                throw new ApiException("Bad Request");
            }

            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            // The connection is never opened here. Dapper's Execute opens a closed connection for
            // the call and closes it afterwards, so the update still runs.
            using (SqlConnection conn = new SqlConnection(globConnString))
            {
                value.UpdatedBy = 99;
                value.UpdatedDate = DateTimeExtension.GetUTC();
                value.StatusID = 3;

                // The update matches on OrderTransaction, not the purchase id. If no row matches,
                // the proof creation still runs and 200 is returned.
                var query = @"Update PaketProgramBeli Set StatusID=@StatusID,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where OrderTransaction=@OrderId";
                conn.Execute(query, value);

                await service.CreateBuktiByOrderId(value.OrderId, "mandiri");

                resp.StatusCode = 200;
                resp.Message = "Success";
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)200); //Response
            }
        }

        /// <summary>
        /// Returns the BeliManager page of purchases for the caller. The ApiRequestList body
        /// carries the paging and search input.
        /// </summary>
        [Route("~/api/global/pembelian-paket")]
        [HttpPost]
        public async Task<IHttpActionResult> GetPembelianPaket([FromBody] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<PembelianPaketDto>>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var manager = new BeliManager(connString);

            var response = await manager.GetPage(value, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = response;
            return new IDEActionResult<ApiResponse<ApiResponseList<PembelianPaketDto>>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Returns one purchase record by id through BeliManager, scoped by the current user. An id
        /// of 0 is refused.
        /// </summary>
        [Route("~/api/global/pembelian-paket/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PembelianPaketDto>))]
        public async Task<IHttpActionResult> GetPembelianPaketById(long id)
        {
            var resp = new ApiResponse<PembelianPaketDto>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext); 

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var manager = new BeliManager(connString);

            var response = await manager.GetPembelianPaketById(id, currentUser);


            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = response;

            return new IDEActionResult<ApiResponse<PembelianPaketDto>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// The public PUT route only forwards to the private worker below.
        /// </summary>
        [Route("~/api/global/pembelian-paket")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> UpdatePembelianPaket([FromBody] PaketProgramBeliBuktiUpdDTO value)
        {
            return await this.UpdatePembelianPaketAsync(value);
        }

        /// <summary>
        /// Applies a purchase update through GlobalService.UpdatePaketProgramBeli with the current
        /// user. The body gets status 200 and no Data unless the service throws.
        /// </summary>
        private async Task<IHttpActionResult> UpdatePembelianPaketAsync(PaketProgramBeliBuktiUpdDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliBuktiUpdDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            await service.UpdatePaketProgramBeli(value, CustomAuthorize.GetCurrentUser(this.ActionContext));

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramBeliBuktiUpdDTO>>(Request, resp, (HttpStatusCode)200); //Response

        }

        /// <summary>
        /// Validates a purchase's receipt through the service. The request body has the same shape
        /// as the purchase update, and no Data is returned.
        /// </summary>
        [Route("~/api/global/pembelian-paket-validate-resi")]
        [HttpPut]
        public async Task<IHttpActionResult> ValidateResiPembelianPaketAsync([FromBody] PaketProgramBeliBuktiUpdDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliBuktiUpdDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            await service.ValidateResiPaketProgramBeli(value, CustomAuthorize.GetCurrentUser(this.ActionContext));


            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramBeliBuktiUpdDTO>>(Request, resp, (HttpStatusCode)200); //Response

        }


        /// <summary>
        /// The status filter comes from the route id, and paging comes from the body; both go to
        /// BeliManager.GetPageByStatus.
        /// </summary>
        [Route("~/api/global/pembelian-paket/by-status/{id}")]
        [HttpPost]
        public async Task<IHttpActionResult> GetPembelianPaketByStatus(int id, [FromBody] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<PembelianPaketDto>>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var manager = new BeliManager(connString);

            var response = await manager.GetPageByStatus(id, value, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = response;
            return new IDEActionResult<ApiResponse<ApiResponseList<PembelianPaketDto>>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Lists all of the signed-in student's purchases with package details and a display
        /// status. There is no paging, so the totals are just the row count.
        /// </summary>
        [Route("~/api/global/pembahasan")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetPembahasan([FromUri] TryoutKuDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuDTO>>();

            // Both totals start at 0 and keep that value if the query returns nothing.
            TryoutKuDTO cari = value; int total = 0, totalfiltered = 0;
            List<TryoutKuDTO> data = new List<TryoutKuDTO>();

            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            using (SqlConnection conn = new SqlConnection(globConnString))
            {
                conn.Open();
                var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

                var siswaID = currentUser.SiswaID;
                // Purchases are selected by the caller's SiswaID and joined to the VPaketProgram
                // view for name, type, end date, description and image.
                var query = $@"select pb.PaketProgramBeliID,pb.SiswaID,pb.Harga,pb.StatusID,p.Nama,p.Jenis,p.TanggalSelesai,p.Keterangan,p.UrlImage from PaketProgramBeli pb inner join VPaketProgram p on pb.PaketProgramID=p.PaketProgramID where pb.siswaID=@siswaID";
                // The fourth argument true asks Dapper to buffer, so all rows are read into memory
                // before the connection is closed.
                data = conn.Query<TryoutKuDTO>(query, new { siswaID }, null, true, null, null).ToList();

                //get status name penerapan
                foreach (var item in data)
                {
                    // Each row's numeric StatusID is turned into a name, style and code in memory
                    // through out parameters, with no extra query per row.
                    service.SetStatusPaketBeli(item.StatusID, out string statusName, out string statusStyle, out string statusCode);
                    item.StatusName = statusName;
                    item.StatusStyle = statusStyle;
                    item.StatusCode = statusCode;
                }

                // No filter is applied after the query, so TotalRecords and TotalRecordsFiltered
                // are always equal.
                total = data.Count();
                totalfiltered = total;
                conn.Close();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<TryoutKuDTO>()
            {

                Records = data,
                TotalRecords = total,
                TotalRecordsFiltered = totalfiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(
                Request,
                resp,
                (HttpStatusCode)200
                ); //Response

        }


        /// <summary>
        /// Builds a ranking from the posted request and wraps it as a list. A null body is refused.
        /// </summary>
        [Route("~/api/global/ranking")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<RankingDTO>>))]
        public async Task<IHttpActionResult> GetRanking(RankingRequestDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<RankingDTO>>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            // GetRanking is synchronous and its result is enumerated by Count, so the totals
            // reflect exactly the records returned.
            var rslt = service.GetRanking(value, currentUser);

            var total = rslt.Count();
            var totalFiltered = total;

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<RankingDTO>()
            {

                Records = rslt,
                TotalRecords = total,
                TotalRecordsFiltered = totalFiltered

            };
            return new IDEActionResult<ApiResponse<ApiResponseList<RankingDTO>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Returns the service's dashboard for the caller. For members whose Kode contains "ALFZ",
        /// two totals are replaced with counts from Redis.
        /// </summary>
        [Route("~/api/global/dashboard")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DashboardGlobalDTO>))]
        public async Task<IHttpActionResult> GetDashboard()
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            CacheService cacheService = new CacheService();
            RedisService redisService = new RedisService();

            var result = service.GetDashboard(currentUser);

            var member = await cacheService.GetCacheMemberByID(currentUser.MemberID);
            // string.Contains is ordinal and case-sensitive, so only the exact uppercase fragment
            // "ALFZ" triggers the override.
            if (member.Kode.Contains("ALFZ"))
            {
                // TotalSiswa becomes the Redis count for this member, and TotalKeseluruhanSiswa
                // becomes the Redis count across all codes matching "ALFZ". Both replace the
                // values the service computed.
                int totalSiswa = await redisService.GetTotalSiswaByMemberId(currentUser.MemberID);
                int totalAlfz = await redisService.GetTotalSiswaByCodeLike("ALFZ");

                result.TotalSiswa = totalSiswa;
                result.TotalKeseluruhanSiswa = totalAlfz;
            }


            var resp = new ApiResponse<DashboardGlobalDTO>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = result

            };
            return new IDEActionResult<ApiResponse<DashboardGlobalDTO>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Anonymous GET that asks the service to delete proof rows and reports how many went.
        /// Example: 5 deletions yield the message "Success delete 5 bukti !".
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/deleteBuktiGratis")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<object>))]
        public async Task<IHttpActionResult> DeleteBuktiFree()
        {
            var resp = new ApiResponse<object>();
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            int deleted = service.DeleteBuktiBeli();

            resp.StatusCode = 200;
            resp.Message = "Success delete " + deleted.ToString() + " bukti !";
            return new IDEActionResult<ApiResponse<object>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Returns the service's registrant recap list for the caller unchanged, with body status
        /// 200.
        /// </summary>
        [Route("~/api/global/dashboard/rekap-pendaftar")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<List<ViewDetailProgram>>))]
        public async Task<IHttpActionResult> GetDashboardRekapPendaftar()
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);


            var resp = new ApiResponse<List<ViewDetailProgram>>();

            resp.Data = await service.GetDashboardRekapPendaftarAsync(currentUser);
            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<List<ViewDetailProgram>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// A caller without a SiswaID passes 0 through GetValueOrDefault. Note that GetGrafikTryout
        /// takes the user first and the id second, while the pelajaran variant takes them in
        /// reverse order.
        /// </summary>
        [Route("~/api/global/grafik")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<GrafikTryoutDto>))]
        public async Task<IHttpActionResult> GetGrafikTryout()
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

           

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            var resp = new ApiResponse<GrafikTryoutDto>()
            {
                Data = service.GetGrafikTryout(currentUser, currentUser.SiswaID.GetValueOrDefault()),
                StatusCode = 200,
                Message = "Success"
            };
            return new IDEActionResult<ApiResponse<GrafikTryoutDto>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Per-subject chart for the caller's SiswaID, or 0 when the caller has none.
        /// </summary>
        [Route("~/api/global/grafik-pelajaran")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<GrafikTryoutDto>))]
        public async Task<IHttpActionResult> GetGrafikPelajaran()
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var resp = new ApiResponse<GrafikDto>()
            {
                Data = service.GetGrafikTryoutPelajaran(currentUser.SiswaID.GetValueOrDefault(), currentUser),
                StatusCode = 200,
                Message = "Success"
            };
            return new IDEActionResult<ApiResponse<GrafikDto>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// month and year are required query integers and are not range-checked here. A value such
        /// as month=13 is passed through to GetSummaryPembelian as is.
        /// </summary>
        [Route("~/api/global/sum-pembelian")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SummaryPembelianDTO>))]
        public async Task<IHttpActionResult> GetSummaryPembelian([FromUri]int month, [FromUri]int year)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            var resp = new ApiResponse<SummaryPembelianDTO>();
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = await service.GetSummaryPembelian(month, year, currentUser);
            return new IDEActionResult<ApiResponse<SummaryPembelianDTO>>(Request, resp, (HttpStatusCode)200); //Response

        }

        /// <summary>
        /// Resets one work record scoped by MemberID. Failure is signalled by body StatusCode 1001
        /// with a message, while the HTTP status stays 200 in both cases.
        /// </summary>
        [Route("~/api/global/reset-pengerjaan/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetPengerjaanSiswa(int id)
        {
            var resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;


            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            if (await service.ResetPengerjaan(id, currentUser.MemberID))
            {
                resp.StatusCode = 200;
            }
            else
            {
                resp.StatusCode = 1001;
                resp.Message = "Data pengerjaan gagal direset !!!";
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Same route name as the GET overload, but it is a POST whose three values all come from
        /// the query string. deleteKantong tells the service whether to remove kantong data as
        /// well. Failure gives body code 1001.
        /// </summary>
        [Route("~/api/global/reset-pengerjaan")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetPengerjaanSiswa([FromUri] int id, [FromUri] int paketProgramBeliID, [FromUri] bool deleteKantong )
        {
            var resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;


            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            if (await service.ResetPengerjaan(id, paketProgramBeliID, currentUser.MemberID,deleteKantong))
            {
                resp.StatusCode = 200;
            }
            else
            {
                resp.StatusCode = 1001;
                resp.Message = "Data pengerjaan gagal direset !!!";
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }


        /// <summary>
        /// Reset by attendance record id. UserID is passed as 0 when the caller has none. Failure
        /// gives body code 1001.
        /// </summary>
        [Route("~/api/global/reset-pengerjaan-by-absen/{id}")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> ResetPengerjaanSiswaByAbsen(int id)
        {
            var resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;


            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            if (await service.ResetPengerjaanByAbsenId(id, currentUser.UserID.GetValueOrDefault(), currentUser.MemberID))
            {
                resp.StatusCode = 200;
            }
            else
            {
                resp.StatusCode = 1001;
                resp.Message = "Data pengerjaan gagal direset !!!";
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Asks the service to allow a retry for an attendance record. Failure reuses the reset
        /// failure text and code 1001.
        /// </summary>
        [Route("~/api/global/retry-pengerjaan-by-absen/{id}")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> RetryPengerjaan(int id)
        {
            var resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;


            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            if (await service.RetryPengerjaan(id, currentUser.UserID.GetValueOrDefault(), currentUser.MemberID))
            {
                resp.StatusCode = 200;
            }
            else
            {
                resp.StatusCode = 1001;
                resp.Message = "Data pengerjaan gagal direset !!!";
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }


        /// <summary>
        /// The GET and POST promo routes share GetPromo, so the PromoRequest can come from the
        /// query string or the body.
        /// </summary>
        [Route("~/api/global/promo")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ApiResponseList<PromoView>>))]
        public async Task<IHttpActionResult> GetPromoMethodGET([FromUri] PromoRequest value)
        {
            IHttpActionResult hasil = await this.GetPromo(value);
            return hasil;
        }

        [Route("~/api/global/promo-post")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<PromoView>>))]
        public async Task<IHttpActionResult> GetPromoMethodPost([FromBody] PromoRequest value)
        {
            IHttpActionResult hasil = await this.GetPromo(value);
            return hasil;
        }

        /// <summary>
        /// Returns the PromoManager list for the caller. Filtering by member, if any, happens
        /// inside GetPromoListAsync.
        /// </summary>
        private async Task<IHttpActionResult> GetPromo(PromoRequest value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PromoManager(connString);

            var resp = new ApiResponse<ApiResponseList<PromoView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetPromoListAsync(value, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<PromoView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Creates a promo. MemberID, CreatedBy and CreatedDate are taken from the server, and
        /// StatusID defaults to 0 only when the client left it null; an explicit value such as 1 is
        /// kept.
        /// </summary>
        [Route("~/api/global/promo")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PromoCreate>))]
        public async Task<IHttpActionResult> CreatePromo([FromBody] PromoCreate value)
        {
            var resp = new ApiResponse<PromoCreate>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            value.Promo.MemberID = currentUser.MemberID;
            value.Promo.CreatedBy = currentUser.UserID;
            value.Promo.CreatedDate = DateTimeExtension.GetUTC();

            if (!value.Promo.StatusID.HasValue)
            {
                value.Promo.StatusID = 0;
            }

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PromoManager(connString);

            await manager.CreatePromoAsync(value);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PromoCreate>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Updates a promo, stamping UpdatedBy and UpdatedDate from the caller. Unlike UpdateTag
        /// and UpdateMentor, no existence check precedes the update here.
        /// </summary>
        [Route("~/api/global/promo")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PromoUpdate>))]
        public async Task<IHttpActionResult> UpdatePromo([FromBody] PromoUpdate value)
        {
            var resp = new ApiResponse<PromoUpdate>();
            var user = new UserDTO();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            value.Promo.UpdatedBy = currentUser.UserID;
            value.Promo.UpdatedDate = DateTimeExtension.GetUTC();

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PromoManager(connString);

            int? promoID = await manager.UpdatePromoAsync(value);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PromoUpdate>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Deletes a promo by query-string id. An id of 0 is not refused here and is passed
        /// straight to the manager.
        /// </summary>
        [Route("~/api/global/promo")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> DeletePromo(int id)
        {
            var resp = new ApiResponse<string>();

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PromoManager(connString);

            int? promoID = await manager.DeletePromoAsync(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Returns one promo by id without a user scope. An id of 0 is refused.
        /// </summary>
        [Route("~/api/global/promo/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PromoView>))]
        public async Task<IHttpActionResult> GetPromoById(int id)
        {
            var resp = new ApiResponse<PromoView>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PromoManager(connString);

            var rslt = await manager.GetPromoAsync(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;

            return new IDEActionResult<ApiResponse<PromoView>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Looks up a promo by code for a given package, type and previous package price, as in
        /// promo/kode?kode=ABC&amp;id=3&amp;jenis=1&amp;hargaPaketSebelumnya=100000. An empty code
        /// is refused, and all three integers must be present for binding.
        /// </summary>
        [Route("~/api/global/promo/kode")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<Promo>))]
        public async Task<IHttpActionResult> GetPromoByKode([FromUri] string kode, [FromUri] int id, [FromUri] int jenis, [FromUri] int hargaPaketSebelumnya)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext); 
            var resp = new ApiResponse<TELVILIO.Addon.Global.Model.Promo>();
            if (string.IsNullOrEmpty(kode))
            {
                throw new ApiException("Bad Request");
            }

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PromoManager(connString);

            var rslt = await manager.GetPromoAsync(kode, id, jenis, hargaPaketSebelumnya, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;

            return new IDEActionResult<ApiResponse<TELVILIO.Addon.Global.Model.Promo>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// The GET and POST tag routes share GetTag, differing only in where the ApiRequestList
        /// comes from.
        /// </summary>
        [Route("~/api/global/tag")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ApiResponseList<TagView>>))]
        public async Task<IHttpActionResult> GetTagMethodGET([FromUri] ApiRequestList value)
        {
            IHttpActionResult hasil = await this.GetTag(value);
            return hasil;
        }

        [Route("~/api/global/tag-post")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<TagView>>))]
        public async Task<IHttpActionResult> GetTagMethodPost([FromBody] ApiRequestList value)
        {
            IHttpActionResult hasil = await this.GetTag(value);
            return hasil;
        }

        /// <summary>
        /// Returns the TagManager list for the caller with body status 200.
        /// </summary>
        private async Task<IHttpActionResult> GetTag(ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new TagManager(connString);

            var resp = new ApiResponse<ApiResponseList<TagView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetTagListAsync(value, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<TagView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Tag mapping with the boolean argument false. The tag-mapping-isi route below is
        /// identical except that it passes true.
        /// </summary>
        [Route("~/api/global/tag-mapping")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ApiResponseList<TagView>>))]
        public async Task<IHttpActionResult> GetTagMapping([FromUri] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new TagManager(connString);

            var resp = new ApiResponse<ApiResponseList<TagView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetTagMappingAsync(value,false, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<TagView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Same as tag-mapping but with the boolean true, so GetTagMappingAsync takes its alternate
        /// path.
        /// </summary>
        [Route("~/api/global/tag-mapping-isi")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<ApiResponseList<TagView>>))]
        public async Task<IHttpActionResult> GetTagMappingIsi([FromUri] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new TagManager(connString);

            var resp = new ApiResponse<ApiResponseList<TagView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetTagMappingAsync(value, true, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<TagView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Creates a tag with MemberID, CreatedBy and CreatedDate filled from the caller and the
        /// UTC clock.
        /// </summary>
        [Route("~/api/global/tag")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<TagCreate>))]
        public async Task<IHttpActionResult> CreateTag([FromBody] TagCreate value)
        {
            var resp = new ApiResponse<TagCreate>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            value.Tag.MemberID = currentUser.MemberID;
            value.Tag.CreatedBy = currentUser.UserID;
            value.Tag.CreatedDate = DateTimeExtension.GetUTC();

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new TagManager(connString);

            await manager.CreateTagAsync(value);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TagCreate>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Checks that the tag exists first and answers 404 in both the body and HTTP if it does
        /// not. The update is sent through a second TagManager built on the same connection string.
        /// </summary>
        [Route("~/api/global/tag")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<TagUpdate>))]
        public async Task<IHttpActionResult> UpdateTag(int id, [FromBody] TagUpdate value)
        {
            var resp = new ApiResponse<TagUpdate>();
            var user = new UserDTO();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var tagManager = new TagManager(connString);

            TagView tag = await tagManager.GetTagAsync(id);
            if (tag == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<TagUpdate>>(Request, resp, (HttpStatusCode)404); //Response
            }

            var manager = new TagManager(connString);
            await manager.UpdateTagAsync(id, value, currentUser.UserID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TagUpdate>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Deletes a tag by query-string id. An id of 0 is not refused, and the manager's return
        /// value does not change the response.
        /// </summary>
        [Route("~/api/global/tag")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> DeleteTag(int id)
        {
            var resp = new ApiResponse<string>();

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new TagManager(connString);

            int? tagID = await manager.DeleteTagAsync(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Returns one tag by id. An id of 0 is refused, and a missing tag gives null Data with
        /// 200.
        /// </summary>
        [Route("~/api/global/tag/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TagView>))]
        public async Task<IHttpActionResult> GetTagById(int id)
        {
            var resp = new ApiResponse<TagView>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new TagManager(connString);

            var rslt = await manager.GetTagAsync(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;

            return new IDEActionResult<ApiResponse<TagView>>(Request, resp, (HttpStatusCode)200); //Response
        }


        /// <summary>
        /// Anonymous Midtrans callback. Only the presence of OrderId is checked here, and all
        /// status handling is done by MidtransNotification.
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/midtrans/status")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<PaketProgramBeliDTO>>))]
        public async Task<IHttpActionResult> UpdateMidtransStatus([FromBody] UpdatePaketProgramBeliDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (value.OrderId == null)
            {
                throw new ApiException("Bad Request");
            }

            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            await service.MidtransNotification(value);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)200); //Response
        }

        #region BNI

        /// <summary>
        /// Anonymous BNI virtual-account callback. It sets StatusID 3 on every purchase with this
        /// OrderTransaction, then creates the proof through the service labelled "bni".
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/bni-va/status")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<PaketProgramBeliDTO>>))]
        public async Task<IHttpActionResult> UpdateBniVAStatus([FromBody] UpdatePaketProgramBeliDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (value.OrderId == null)
            {
                throw new ApiException("Bad Request");
            }

            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            using (SqlConnection conn = new SqlConnection(globConnString))
            {
                conn.Open();
                value.UpdatedBy = 99;
                value.UpdatedDate = DateTimeExtension.GetUTC();
                value.StatusID = 3;

                // The statement writes only StatusID. The UpdatedBy and UpdatedDate values set
                // just above stay on the DTO.
                var query = @"Update PaketProgramBeli Set StatusID=@StatusID where OrderTransaction=@OrderId";
                conn.Execute(query, value);

                await service.CreateBuktiByOrderId(value.OrderId, "bni");

                conn.Close();
                resp.StatusCode = 200;
                resp.Message = "Success";
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)200); //Response
            }
        }
        #endregion

        #region BSI

        /// <summary>
        /// Anonymous BSI virtual-account callback. It follows the BNI flow, with the proof labelled
        /// "bsi".
        /// </summary>
        [AllowAnonymous]
        [Route("~/api/global/bsi-va/status")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<PaketProgramBeliDTO>>))]
        public async Task<IHttpActionResult> UpdateBsiVAStatus([FromBody] UpdatePaketProgramBeliDTO value)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            if (value.OrderId == null)
            {
                throw new ApiException("Bad Request");
            }

            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);
            using (SqlConnection conn = new SqlConnection(globConnString))
            {
                conn.Open();
                value.UpdatedBy = 99;
                value.UpdatedDate = DateTimeExtension.GetUTC();
                value.StatusID = 3;

                // As in the BNI callback, only StatusID is written, for every row whose
                // OrderTransaction equals OrderId.
                var query = @"Update PaketProgramBeli Set StatusID=@StatusID where OrderTransaction=@OrderId";
                conn.Execute(query, value);

                await service.CreateBuktiByOrderId(value.OrderId, "bsi");

                conn.Close();
                resp.StatusCode = 200;
                resp.Message = "Success";
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, (HttpStatusCode)200); //Response
            }
        }
        #endregion

        #region KERANJANG KU
        /// <summary>
        /// Returns the service's own envelope unchanged, so the body StatusCode is whatever
        /// GetKeranjang set, while the HTTP status is always 200.
        /// </summary>
        [Route("~/api/global/keranjang")]
        [HttpPost]
        public async Task<IHttpActionResult> GetKeranjang([FromBody] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var resp = await service.GetKeranjang(value, currentUser);

            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(
                Request,
                resp,
                (HttpStatusCode)200
                ); //Response
        }

        /// <summary>
        /// A POST route with the id in the path. The service builds the whole envelope for that
        /// cart item.
        /// </summary>
        [Route("~/api/global/keranjang/{id}")]
        [HttpPost]
        public async Task<IHttpActionResult> GetKeranjangById(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var resp = await service.GetKeranjangDetail(id, currentUser);

            return new IDEActionResult<ApiResponse<TryoutKuPembelianDTO>>(
                Request,
                resp,
                (HttpStatusCode)200
                ); //Response
        }
        #endregion

        #region PAKET KU
        /// <summary>
        /// Package-list route that reuses GetKeranjang, so both routes return the same data for the
        /// same request.
        /// </summary>
        [Route("~/api/global/paketku")]
        [HttpPost]
        public async Task<IHttpActionResult> GetPaketKu([FromBody] ApiRequestList value)
        {
            return await this.GetKeranjang(value);
        }

        /// <summary>
        /// Unlike keranjang/{id}, this route looks the package up by TryoutKu id through
        /// GetPaketDetailByTryoutId.
        /// </summary>
        [Route("~/api/global/paketku/{id}")]
        [HttpPost]
        public async Task<IHttpActionResult> GetPaketKuById(int id)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var resp = await service.GetPaketDetailByTryoutId(id, currentUser);

            return new IDEActionResult<ApiResponse<TryoutKuPembelianDTO>>(
                Request,
                resp,
                (HttpStatusCode)200
                ); //Response
        }
        #endregion

        #region MENTOR
        /// <summary>
        /// Returns the MentorManager list for the caller with body status 200.
        /// </summary>
        [Route("~/api/global/mentor-get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<TagView>>))]
        public async Task<IHttpActionResult> GetMentor([FromBody] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new MentorManager(connString);

            var resp = new ApiResponse<ApiResponseList<MentorView>>()
            {
                StatusCode = 200,
                Message = "Success",
                Data = await manager.GetMentorListAsync(value, currentUser)
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<MentorView>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Creates a mentor with MemberID, CreatedBy and CreatedDate filled from the caller and the
        /// UTC clock.
        /// </summary>
        [Route("~/api/global/mentor")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<TagCreate>))]
        public async Task<IHttpActionResult> CreateMentor([FromBody] MentorCreate value)
        {
            var resp = new ApiResponse<MentorCreate>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            value.Mentor.MemberID = currentUser.MemberID;
            value.Mentor.CreatedBy = currentUser.UserID;
            value.Mentor.CreatedDate = DateTimeExtension.GetUTC();

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new MentorManager(connString);

            await manager.CreateMentorAsync(value);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<MentorCreate>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Checks that the mentor exists first and answers 404 if it does not. The update is then
        /// sent through a second MentorManager with the caller's UserID.
        /// </summary>
        [Route("~/api/global/mentor")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<MentorUpdate>))]
        public async Task<IHttpActionResult> UpdateMentor(int id, [FromBody] MentorUpdate value)
        {
            var resp = new ApiResponse<MentorUpdate>();
            var user = new UserDTO();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var mentorManager = new MentorManager(connString);

            MentorView mentor = await mentorManager.GetMentorAsync(id);
            if (mentor == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<MentorUpdate>>(Request, resp, (HttpStatusCode)404); //Response
            }

            var manager = new MentorManager(connString);
            await manager.UpdateMentorAsync(id, value, currentUser.UserID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<MentorUpdate>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Deletes a mentor by query-string id. An id of 0 is not refused, and the manager's return
        /// value does not change the response.
        /// </summary>
        [Route("~/api/global/mentor")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> DeleteMentor(int id)
        {
            var resp = new ApiResponse<string>();

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new MentorManager(connString);

            int? mentoreach = await manager.DeleteMentorAsync(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }

        /// <summary>
        /// Returns one mentor by id. An id of 0 is refused, and a missing mentor gives null Data
        /// with 200.
        /// </summary>
        [Route("~/api/global/mentor/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TagView>))]
        public async Task<IHttpActionResult> GetMentorById(int id)
        {
            var resp = new ApiResponse<MentorView>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new MentorManager(connString);

            var rslt = await manager.GetMentorAsync(id);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;

            return new IDEActionResult<ApiResponse<MentorView>>(Request, resp, (HttpStatusCode)200); //Response
        }

        #endregion

        #region LEADERBOARD

        /// <summary>
        /// paketId is optional. Omitting it passes null to GetLeadboard, which then decides the
        /// scope.
        /// </summary>
        [Route("~/api/global/leaderboard")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<List<RankingDTO>>))]
        public async Task<IHttpActionResult> GetLeaderboard([FromUri] int? paketId)
        {
            var resp = new ApiResponse<LeaderboardResultDto>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var rslt = await service.GetLeadboard(paketId, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<LeaderboardResultDto>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        /// <summary>
        /// Lists finished tryout packages that match the optional keyword. An absent keyword binds
        /// as null and is passed through as is.
        /// </summary>
        [Route("~/api/global/tryout-selesai")]
        [HttpGet]
        public async Task<IHttpActionResult> GetTryoutSelesai([FromUri]string keyword)
        {
            var resp = new ApiResponse<List<TryoutPaketDto>>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var rslt = await service.GetListPaketTOSelesai(keyword, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<List<TryoutPaketDto>>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        #endregion

        #region SERTIFIKAT EA/TOEFL
        /// <summary>
        /// Returns certificate data for a record id, scoped by the current user, without producing
        /// a file.
        /// </summary>
        [Route("~/api/global/sertifikat-ea/{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetSertifikatEa(long id)
        {

            var resp = new ApiResponse<SertifikatDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var path = HostingEnvironment.MapPath("~/App_Data");
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var managerSertifikat = new SertifikatManager(globConnString);

            SertifikatDTO dto = await managerSertifikat.GetSertifikatEa(id, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";            
            resp.Data = dto;     

            return new IDEActionResult<ApiResponse<SertifikatDTO>>(Request, resp, (HttpStatusCode)200); //Response


        }

        /// <summary>
        /// Generates a certificate PDF under App_Data/Sertifikat-Toefl and streams it back inline.
        /// </summary>
        [Route("~/api/global/download-sertifikat-ea/{id}")]
        [HttpPost]
        public async Task<HttpResponseMessage> GetDownloadSertifikatEa(long id)
        {

            var path = HostingEnvironment.MapPath("~/App_Data");
            var folderPath = Path.Combine(path, "Sertifikat-Toefl");

            //kalau folder tidak ada, maka create
            if (!Directory.Exists(folderPath))
            {
                // The folder is created before generation so the PDF can be written into it.
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(folderPath);
            }

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var managerSertifikat = new SertifikatManager(globConnString);

            SertifikatDTO dto = await managerSertifikat.GetSertifikatEa(id, currentUser);

            // The generator receives the App_Data root, not the subfolder, together with the
            // certificate data loaded just above.
            await managerSertifikat.GenerateSertifikatToefl(id, path, dto, currentUser);

            // For id 42 the file is SERTIFIKAT-TOEFL-42.pdf. The generator must have written
            // exactly that name into the subfolder, otherwise ReadAllBytes throws
            // FileNotFoundException.
            var newFileName = string.Format(@"SERTIFIKAT-TOEFL-{0}.pdf", id);
            string fileName = Path.Combine(folderPath, newFileName);

            var result = new HttpResponseMessage(HttpStatusCode.OK);
            var fileInfo = new FileInfo(fileName);
            // The whole PDF is read into memory. ContentLength comes from FileInfo, so it equals
            // the byte count read.
            var bytes = File.ReadAllBytes(fileName);
            var ms = new MemoryStream(bytes);

            result.Content = new StreamContent(ms);
            result.Content.Headers.ContentLength = fileInfo.Length;

            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
            ContentDispositionHeaderValue contentDisposition = null;
            // For id 42 the parsed header text is "inline; filename=SERTIFIKAT-TOEFL-42.pdf.pdf".
            // The assignment below then sets FileName back to SERTIFIKAT-TOEFL-42.pdf.
            if (ContentDispositionHeaderValue.TryParse("inline; filename=" + newFileName + ".pdf", out contentDisposition))
            {
                result.Content.Headers.ContentDisposition = contentDisposition;
            }

            result.Content.Headers.ContentDisposition.FileName = newFileName;

            return result;
        }

        #endregion

        #region GENERATE PSIKOTEST PSD


        /// <summary>
        /// Runs the psikotest generation procedure for a schedule id through RawManager. The call
        /// is synchronous and its result is not checked, so the response is 200 unless it throws.
        /// </summary>
        [Route("~/api/global/generate-psikotest-psd/{jadwalUjianID}")]
        [HttpPost]
        public async Task<IHttpActionResult> GeneratePsikotestPsd(int jadwalUjianID)
        {

            var resp = new ApiResponse<string>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            var manager = new RawManager();
            manager.SpGeneratePsikotestPsd(jadwalUjianID, currentUser);

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }

        #endregion

        #region INJECT PAKET PROGRAM BELI
        /// <summary>
        /// Inserts purchase records in bulk through BeliManager. The returned count is shown in the
        /// message, for example "Success inject 12 data." when 12 rows were added.
        /// </summary>
        [Route("~/api/global/inject-paket-program")]
        [HttpPost]
        public async Task<IHttpActionResult> InjectPaketProgram([FromBody] InjectPaketProgramBeliDTO value)
        {
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new BeliManager(connString);

            var result = await manager.InjectPaketProgram(value, currentUser);

            var resp = new ApiResponse<string>();
            resp.StatusCode = 200;
            resp.Message =string.Format("Success inject {0} data.", result);            
            return new IDEActionResult<ApiResponse<string>>(Request, resp, (HttpStatusCode)200); //Response
        }
        #endregion

        /// <summary>
        /// Both route values are packed into a KelasOnlineDto as PaketProgramBeliID and TryoutKuID
        /// and passed to the service with the caller.
        /// </summary>
        [Route("~/api/global/paket-with-email/{id}/{toId}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPaketWithEmail(int id,int toId)
        {
            var resp = new ApiResponse<PaketProgramView>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var paket = await service.GetPaketProgramByBeliIdAsync(new KelasOnlineDto { PaketProgramBeliID = id, TryoutKuID = toId }, currentUser);


            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = paket;

            return new IDEActionResult<ApiResponse<PaketProgramView>>(Request, resp, (HttpStatusCode)200); //Response
        }

        #region VALIDATE KODE PROMOTOR
        /// <summary>
        /// Validates a unique code through the service. Any exception is turned into body code 400
        /// carrying the exception text, and the HTTP status is 200 in both cases.
        /// </summary>
        [Route("~/api/global/validate-kode/{kode}")]
        [HttpGet]
        public async Task<IHttpActionResult> ValidateKodeEmail(string kode)
        {
            var resp = new ApiResponse<PaketProgramBeliEmailView>();
            try
            {
                var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
                var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
                var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;
                var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);



                var rst = await service.ValidateKodeUnikAsync(kode);
                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = rst;
            }
            catch (Exception ex)
            {
                resp.StatusCode = 400;
                resp.Message = ex.Message;
            }
            return new IDEActionResult<ApiResponse<PaketProgramBeliEmailView>>(Request, resp, (HttpStatusCode)200); //Response
        }
        #endregion

        /// <summary>
        /// Builds certificate data for UTBK results from the same ranking request shape used by
        /// GetRanking. A null body is refused.
        /// </summary>
        [Route("~/api/global/sertifikat-utbk")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<ReportUTBKDTO>>))]
        public async Task<IHttpActionResult> GetForSertifikatUTBK(RankingRequestDTO value)
        {
            var resp = new ApiResponse<SertifikatUTBKResult>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
            var telvilioConnString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var globConnString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var kantongConnString = ConfigurationManager.ConnectionStrings["TELVILIOKantongConn"].ConnectionString;

            var service = new GlobalService(telvilioConnString, globConnString, kantongConnString);

            var rslt = service.GetForSertifikatUTBK(value, currentUser);
            
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<SertifikatUTBKResult>>(
               Request,
               resp,
               (HttpStatusCode)200
               ); //Response
        }

        

        #region PRIVATE

         

        /// <summary>
        /// Creates a Midtrans transaction for a purchase and returns the same DTO with the order
        /// id, token, status 201, expiry and UpdatedBy filled in. Nothing is saved here; GetBeliV2
        /// persists the result. A price of 0 or less skips the gateway and returns the DTO
        /// unchanged.
        /// </summary>
        private async Task<PaketProgramBeliDTO> CreateMidtrans(PaketProgramBeliDTO paketProgramBeli, CurrentUser currentUser)
        {
            var connString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new PaketProgramManager(connString);
            var siswaManager = new SiswaManager();
            NotificationService notificationService = new NotificationService();

            if (paketProgramBeli.Harga > 0)
            {
                // The order id is the first four uppercase hex characters of a new GUID, then the
                // UTC month and day without padding, a dash, and Unix seconds. Example: prefix
                // AB12, month 11, day 3 gives AB12113-<seconds>. Month 1 day 13 also gives 113, so
                // uniqueness rests on the GUID prefix and the seconds.
                var guid = Guid.NewGuid().ToString().Replace("-", "").ToUpper().Substring(0, 4);
                var tmUnix = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                var bulan = DateTime.UtcNow.Month;
                var tgl = DateTime.UtcNow.Day;
                string orderId = string.Format("{0}{1}{2}-{3}", guid, bulan, tgl, tmUnix);

                List<ItemDetails> itemDetails = new List<ItemDetails>();

                // The package is read to get its name for the single item line. The Midtrans item
                // price equals the purchase price, so it matches GrossAmount.
                PaketProgramView paketProgram = await manager.GetById(paketProgramBeli.PaketProgramID, currentUser);


                // The student's email is optional; the null-conditional leaves Email null when no
                // student is found for the user name and member.
                SiswaDTO siswaDTO = siswaManager.GetByUsername(currentUser.UserName, currentUser.MemberID);


                itemDetails.Add(new ItemDetails()
                {
                    //product
                    Name = paketProgram.Nama,
                    Brand = guid,
                    MerchantName = guid,
                    Quantity = 1,
                    Price = paketProgramBeli.Harga
                });

                // The gateway call uses the member's MemberID. The customer's first name is the
                // login user name, not the student name.
                MidtransTransactionResponse midtransTransactionResponse = await notificationService.MidtransSendAsync(currentUser.MemberID, new MidtransTransaction()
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
                        Email = siswaDTO?.Email,
                    },

                });


                // A null ErrorMessages counts as success. The order id generated above is recorded
                // only in this branch, so a failed call leaves the purchase as it was.
                if (midtransTransactionResponse.ErrorMessages == null)
                {
                    // success can continue next layer
                    paketProgramBeli.OrderTransaction = orderId;
                    paketProgramBeli.TokenTransaction = midtransTransactionResponse.Token;
                    paketProgramBeli.StatusTransaction = 201;
                    var ActiveTime = 1;
                    // TryParse sets its out value to 0 when it fails, so it is reset to 1 here.
                    // Example: an ActivePeriodMidtrans of "24" gives an expiry 24 hours from now,
                    // and a missing or non-numeric setting gives 1 hour.
                    if (!Int32.TryParse(ConfigurationManager.AppSettings["ActivePeriodMidtrans"], out ActiveTime))
                    {
                        ActiveTime = 1;
                    }
                    paketProgramBeli.ExpiredTransaction = DateTime.UtcNow.AddHours(ActiveTime);

                    paketProgramBeli.UpdatedBy = currentUser.UserID;
                }
                else
                {
                    // Only the first gateway error message is raised as an ApplicationException,
                    // which aborts GetBeliV2 before any token is saved.
                    throw new System.ApplicationException(midtransTransactionResponse.ErrorMessages[0].ToString());
                }
            }



            // The same DTO instance is returned, with the transaction fields filled in only when
            // the price was positive.
            return paketProgramBeli;
        }

        #endregion

    }
}
