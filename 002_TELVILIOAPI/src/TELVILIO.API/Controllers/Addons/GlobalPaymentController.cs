/*
 * Starts, bills and completes payments for a program-package purchase row (PaketProgramBeli)
 * identified by its id. The BNI virtual-account action does the work itself: it loads the purchase
 * and sends a BNI cancel request for each record returned by BeliManager.OverwritePembelian. It
 * then asks BNI for a new billing and stores the returned account number through GlobalService.
 * The BSI, Mandiri VA and Mandiri QRIS actions hand the work to TagihanManager. When any action
 * except the completion callback fails, it calls BeliManager.BatalkanPembelianPaketProgram and
 * rethrows as an ApplicationException. The anonymous QRIS completion callback marks the purchase
 * successful and then calls GlobalService.CreateBuktiById.
 */
using Dapper;
using TELVILIO.Addon.Global;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.API.Configs;
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers.Addons
{
    /// <summary>
    /// Every action needs an authenticated caller except the QRIS completion callback, which is
    /// marked AllowAnonymous.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/global/payment")]
    public class GlobalPaymentController : ApiController
    {
        /// <summary>
        /// Builds a BNI virtual-account billing for purchase id. The response carries the purchase
        /// row, with the new order id, account number and expiry filled in when BNI accepts.
        /// </summary>
        [Route("bni-va/{id}")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> PaymentViaBNIVa(int id)
        {
            ApiResponse<PaketProgramBeliDTO> resp = new ApiResponse<PaketProgramBeliDTO>();
            // An id of 0 is rejected before any configuration or database access.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            // The caller's MemberID, UserName and UserID drive the member and student lookups and
            // the UpdatedBy audit value.
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            string TELVILIOConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            string GlobalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            // Used only after a successful billing, to save the token fields on the purchase.
            var managerGlobal = new GlobalService(TELVILIOConnectionString, GlobalConnectionString, "");
            // Serves both as the check that the purchase was created for this method and as the
            // method passed to OverwritePembelian.
            var METODE_BAYAR = 2; //BNI 2
            var managerBeli = new BeliManager(GlobalConnectionString);
            var managerMember = new MemberManager();
            var managerSiswa = new SiswaManager();
            var notify = new NotificationService();

            using (SqlConnection cn = new SqlConnection(GlobalConnectionString))
            {
                cn.Open();

                // The left join adds the package name. The row is matched on PaketProgramBeliID
                // alone, with no member filter.
                var dataPembelianPaketProgram = cn.QueryFirstOrDefault<PaketProgramBeliDTO>("SELECT pb.*,p.nama FROM PaketProgramBeli pb left join PaketProgram p on pb.paketProgramID=p.paketProgramID where pb.PaketProgramBeliID=@id ", new { id = id });
                // A new billing is made only when the purchase chose this method and is still in
                // the Dibuat status. Any other purchase is returned as read, with a success
                // response.
                if (dataPembelianPaketProgram.MetodeBayar == METODE_BAYAR && dataPembelianPaketProgram.StatusID == (int)StatusTransaksiEnum.Dibuat)
                {
                    try
                    {
                        var modelMember = managerMember.GetById(currentUser.MemberID);

                        var guid = Guid.NewGuid();
                        // Takes the first four uppercase hex characters of a fresh GUID with
                        // dashes removed. They prefix the order id and tag this request's log
                        // lines.
                        var guidPrefix = guid.ToString().Replace("-", "").ToUpper().Substring(0, 4);
                        // Month and day are not zero-padded. For example, prefix A1B2 on 7 March
                        // UTC gives "A1B237-" followed by the current Unix seconds.
                        var OrderTransaction = $"{guidPrefix}{DateTime.UtcNow.Month}{DateTime.UtcNow.Day}-{new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds()}";

                        var ItemDetails = new List<ItemDetails>();
                        var managerProgram = new global::TELVILIO.Addon.Global.Manager.PaketProgramManager(GlobalConnectionString);
                        var modelProgram = await managerProgram.GetById(dataPembelianPaketProgram.PaketProgramID, currentUser);
                        var modelSiswa = managerSiswa.GetByUsername(currentUser.UserName, currentUser.MemberID);



                        // Expiry counts from when the purchase was created, not from this call.
                        // The current UTC time is used only when CreatedDate is null.
                        var ExpiryDate = (dataPembelianPaketProgram.CreatedDate ?? DateTime.UtcNow);
                        // Hours come from the ActivePeriodBNIVa app setting and fall back to 1
                        // when it is missing or not an integer. For example, a purchase created at
                        // 10:00 with the setting at 24 expires at 10:00 the next day.
                        int HoursExpiry; if (!int.TryParse(ConfigurationManager.AppSettings["ActivePeriodBNIVa"], out HoursExpiry)) { HoursExpiry = 1; }
                        var ExpiryDateTemp = ExpiryDate.AddHours(HoursExpiry);
                        var timestampEnd = (DateTimeOffset)DateTime.SpecifyKind(ExpiryDateTemp, DateTimeKind.Local);
                        // Each record returned here gets a BNI cancel request carrying its own
                        // OrderTransaction, TokenTransaction and Harga. This happens before the
                        // new billing is requested.
                        var DataPembayaranPaketProgram = await managerBeli.OverwritePembelian(id, METODE_BAYAR, currentUser);
                        if (DataPembayaranPaketProgram.Any())
                        {
                            foreach (var item in DataPembayaranPaketProgram)
                            {
                                // The package is looked up per item so the cancel request's
                                // Description uses that item's package name.
                                var pp = await managerProgram.GetById(item.PaketProgramID, currentUser);

                                await notify.BniVACancelSendAsync(new BNITransaction()
                                {
                                    MemberCode = modelMember.Kode,
                                    TrxId = item.OrderTransaction,
                                    VirtualAccount = item.TokenTransaction,
                                    TrxAmount = item.Harga.ToString(),
                                    CustomerName = modelSiswa.Nama,
                                    CustomerEmail = modelSiswa.Email,
                                    CustomerPhone = modelSiswa.Telepon,
                                    Description = pp.Nama
                                });
                            }
                        }

                        LoggerHandler.Info(guidPrefix + " - " + modelMember.BNIPrefix + modelMember.BNIClientID + modelSiswa.SiswaID.ToString("00000000"));

                        var transaction = new global::TELVILIO.Common.Models.BNITransaction
                        {
                            MemberCode = modelMember.Kode,
                            TrxAmount = dataPembelianPaketProgram.Harga.ToString(),
                            CustomerName = modelSiswa.Nama,
                            CustomerEmail = modelSiswa.Email,
                            CustomerPhone = modelSiswa.Telepon,
                            BillingType = "c",
                            Type = "createbilling",
                            Description = modelProgram.Nama,
                            TrxId = OrderTransaction,
                            DatetimeExpired = timestampEnd.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                            VirtualAccount = string.Concat(modelMember.BNIPrefix, modelMember.BNIClientID, modelSiswa.SiswaID.ToString("00000000"))
                        };

                        // The snake_case, indented JSON is built only for the log line below. The
                        // send call receives the transaction object itself.
                        var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(transaction, new Newtonsoft.Json.JsonSerializerSettings()
                        {
                            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
                            {
                                NamingStrategy = new Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy() { ProcessDictionaryKeys = true }
                            },
                            Formatting = Newtonsoft.Json.Formatting.Indented
                        });

                        LoggerHandler.Info(guidPrefix + " - " + jsonString);

                        // A Status of "000" counts as success, and the assigned account number is
                        // read from Decrypt.VirtualAccount.
                        var GenerateVirtualAccount = await notify.BniVABillingSendAsync(transaction);

                        if (GenerateVirtualAccount.Status == "000")
                        {
                            // The in-memory purchase gets the order id, account number, updater
                            // and computed expiry. UpdateTokenPaketProgram then persists them, and
                            // the same object is returned to the client.
                            dataPembelianPaketProgram.OrderTransaction = OrderTransaction;
                            dataPembelianPaketProgram.TokenTransaction = GenerateVirtualAccount.Decrypt.VirtualAccount;
                            dataPembelianPaketProgram.UpdatedBy = currentUser.UserID;
                            dataPembelianPaketProgram.ExpiredTransaction = ExpiryDateTemp;

                            await managerGlobal.UpdateTokenPaketProgram(dataPembelianPaketProgram, currentUser);

                        }
                        else
                        {
                            // For any other status, BatalkanPembelianPaketProgram is called for
                            // this purchase and BNI's message is thrown.
                            await managerBeli.BatalkanPembelianPaketProgram(id, currentUser);
                            throw new ApplicationException(GenerateVirtualAccount.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from the lookups, cancel notifications, billing or save
                        // lands here. BatalkanPembelianPaketProgram is called, and the outer and
                        // inner messages are joined with a space into an ApplicationException, so
                        // no success response is sent.
                        await managerBeli.BatalkanPembelianPaketProgram(id, currentUser);
                        throw new ApplicationException(e.Message + " " + e.InnerException?.Message);
                    }
                }

                resp.Data = dataPembelianPaketProgram;
                cn.Close();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Leaves billing creation for the purchase to TagihanManager.CreateTagihanBayarAsync and
        /// returns the purchase it gives back.
        /// </summary>
        [Route("bsi-va/{id}")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketProgramBeliDTO>))]
        public async Task<IHttpActionResult> PaymentViaBSIVa(int id)
        {
            ApiResponse<PaketProgramBeliDTO> resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            string GlobalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            try
            {
                var managerTagihan = new global::TELVILIO.Addon.Global.Manager.TagihanManager(GlobalConnectionString);
                var PaketProgramBeli = await managerTagihan.CreateTagihanBayarAsync(id, currentUser);
                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = PaketProgramBeli;
            }
            catch (Exception e)
            {
                // On failure, BatalkanPembelianPaketProgram is called for this purchase id before
                // the combined message is rethrown.
                var managerBeli = new BeliManager(GlobalConnectionString);
                await managerBeli.BatalkanPembelianPaketProgram(id, currentUser);
                throw new ApplicationException(e.Message + " " + e.InnerException?.Message);
            }

            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// The body matches the BSI action line for line. The route is the only difference visible
        /// in this controller.
        /// </summary>
        [Route("mandiri-va/{id}")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> PaymentViaMandiriVa(int id)
        {
            ApiResponse<PaketProgramBeliDTO> resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            string GlobalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            try
            {
                var managerTagihan = new global::TELVILIO.Addon.Global.Manager.TagihanManager(GlobalConnectionString);
                var PaketProgramBeli = await managerTagihan.CreateTagihanBayarAsync(id, currentUser);
                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = PaketProgramBeli;
            }
            catch (Exception e)
            {
                var managerBeli = new BeliManager(GlobalConnectionString);
                await managerBeli.BatalkanPembelianPaketProgram(id, currentUser);
                throw new ApplicationException(e.Message + " " + e.InnerException?.Message);
            }

            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same flow as the BSI and Mandiri VA actions, reached through the QRIS route with PUT.
        /// </summary>
        [Route("mandiri-qris/{id}")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketProgramBeliDTO>))]
        public async Task<IHttpActionResult> PaymentViaMandiriQris(int id)
        {
            ApiResponse<PaketProgramBeliDTO> resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            string GlobalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            try
            {
                var managerTagihan = new global::TELVILIO.Addon.Global.Manager.TagihanManager(GlobalConnectionString);
                var PaketProgramBeli = await managerTagihan.CreateTagihanBayarAsync(id, currentUser);
                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = PaketProgramBeli;
            }
            catch (Exception e)
            {
                var managerBeli = new BeliManager(GlobalConnectionString);
                await managerBeli.BatalkanPembelianPaketProgram(id, currentUser);
                throw new ApplicationException(e.Message + " " + e.InnerException?.Message);
            }

            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Shares its route with the PUT action and differs by verb. It reads the billing through
        /// GetTagihanBayar, yet a failure here also calls BatalkanPembelianPaketProgram.
        /// </summary>
        [Route("mandiri-qris/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<PaketProgramBeliDTO>))]
        public async Task<IHttpActionResult> PaymentViaMandiriQrisGetData(int id)
        {
            ApiResponse<PaketProgramBeliDTO> resp = new ApiResponse<PaketProgramBeliDTO>();
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            string GlobalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            try
            {
                var managerTagihan = new global::TELVILIO.Addon.Global.Manager.TagihanManager(GlobalConnectionString);
                var PaketProgramBeli = await managerTagihan.GetTagihanBayar(id, currentUser);
                resp.StatusCode = 200;
                resp.Message = "Success";
                resp.Data = PaketProgramBeli;
            }
            catch (Exception e)
            {
                var managerBeli = new BeliManager(GlobalConnectionString);
                await managerBeli.BatalkanPembelianPaketProgram(id, currentUser);
                throw new ApplicationException(e.Message + " " + e.InnerException?.Message);
            }

            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Called without authentication. It marks the purchase in the body as successful and then
        /// calls CreateBuktiById for it.
        /// </summary>
        [Route("mandiri-qris/completed")]
        [AllowAnonymous]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<PaketProgramBeliDTO>>))]
        public async Task<IHttpActionResult> MandiriQrisCompleted([FromBody] MandiriQrisCompleted value)
        {
            ApiResponse<PaketProgramBeliDTO> resp = new ApiResponse<PaketProgramBeliDTO>();

            // A missing or unparseable body arrives as null and is rejected.
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            string TELVILIOConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            string GlobalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var managerGlobal = new GlobalService(TELVILIOConnectionString, GlobalConnectionString, "");
            using (SqlConnection cn = new SqlConnection(GlobalConnectionString))
            {
                cn.Open();

                // StatusID is overwritten with Sukses whatever the body sent, so the query below
                // uses it both as the new value and in its guard.
                value.StatusID = (int)StatusTransaksiEnum.Sukses; //Selesai

                // Dapper binds StatusID, PaketProgramBeliID and MemberID from the body's
                // properties by name. The update applies only when the id and member both match.
                // Because of the StatusID != guard, a repeated callback for an already successful
                // purchase changes no row. UpdatedBy is the fixed value 99.
                var query = "Update PaketProgramBeli Set StatusID=@StatusID,UpdatedBy=99,UpdatedDate=GETUTCDATE() where PaketProgramBeliID=@PaketProgramBeliID and MemberID=@MemberID and StatusID != @StatusID";
                int result = cn.Execute(query, value);

                // CreateBuktiById is called with the purchase id and the label "Mandiri Qris"
                // whether or not the update changed a row.
                await managerGlobal.CreateBuktiById(value.PaketProgramBeliID, "Mandiri Qris");

                cn.Close();

                resp.StatusCode = 200;
                resp.Message = "Success";

                // Returning inside the using block disposes the connection after the response is
                // built.
                return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
            }
        }

    }
}
