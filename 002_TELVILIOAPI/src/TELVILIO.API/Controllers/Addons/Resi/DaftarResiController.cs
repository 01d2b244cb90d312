/*
 * Exposes member-scoped CRUD and Excel import endpoints for DaftarResi records. Each action gets
 * the caller from CustomAuthorize.GetCurrentUser, reads the "GlobalConnection" connection string
 * and creates its own DaftarResiManager for that one request. Create takes the owner and creator
 * from the caller. Update, delete and get-by-id first load the stored record and throw
 * ApiException if it belongs to another MemberID. Import saves each uploaded file, reads it into a
 * DataTable, checks every row and bulk-inserts only while no validation message has built up.
 * Every response goes back through IDEActionResult with HttpStatusCode.OK.
 */
using TELVILIO.Common.Models;
using System.Configuration;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using TELVILIO.API.Custom;
using TELVILIO.Common.Http;
using TELVILIO.Common;
using TELVILIO.Common.Exceptions;
using System.Data;
using System.Web;
using TELVILIO.Addon.Global.Model;
using System.Collections.Generic;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Common.Handlers;
using System.Web.Hosting;
using System.IO;
using System.Text.RegularExpressions;
using System;
using TELVILIO.Common.Extension;

namespace TELVILIO.API.Controllers.Addons
{
    /// <summary>
    /// The class-level Authorize attribute means every action needs an authenticated caller, which
    /// is why GetCurrentUser is called without a null check.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/global/daftarresi")]
    public class GlobalDaftarResiControllerController : ApiController
    {
        /// <summary>
        /// This is a POST so the paging and filter request can arrive in the body. The request and
        /// the current user go to the manager, and whatever list it returns becomes resp.Data.
        /// </summary>
        [Route("get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<DaftarResi>>))]
        public async Task<IHttpActionResult> GetDaftarResiMethodGET([FromBody] ApiRequestList value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var manager = new DaftarResiManager(connectionString);
            var resp = new ApiResponse<ApiResponseList<DaftarResiView>> { StatusCode = 200, Message = "Success" };
            resp.Data = await manager.GetDaftarResiListAsync(value, currentUser);
            return new IDEActionResult<ApiResponse<ApiResponseList<DaftarResiView>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarResiCreate>))]
        public async Task<IHttpActionResult> CreateDaftarResi([FromBody] DaftarResiCreate value)
        {
            var resp = new ApiResponse<DaftarResiCreate>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Owner, creator and creation time come from the authenticated user and the UTC clock,
            // so any values the client sent for them are overwritten.
            value.DaftarResi.MemberID = currentUser.MemberID;
            value.DaftarResi.CreatedBy = currentUser.UserID;
            value.DaftarResi.CreatedDate = DateTimeExtension.GetUTC();
            // A missing StatusID is stored as 0. A value the client supplies is kept.
            if (!value.DaftarResi.StatusID.HasValue)
            {
                value.DaftarResi.StatusID = 0;
            }
            var connectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new DaftarResiManager(connectionString);
            await manager.CreateDaftarResiAsync(value);
            // resp.Data is never set, so the reply carries only the status code and message.
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<DaftarResiCreate>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<DaftarResiUpdate>))]
        public async Task<IHttpActionResult> UpdateDaftarResi([FromBody] DaftarResiUpdate value)
        {
            var resp = new ApiResponse<DaftarResiUpdate>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Only the audit fields are stamped here. MemberID is left as sent, and ownership is
            // checked against the stored record below.
            value.DaftarResi.UpdatedBy = currentUser.UserID;
            value.DaftarResi.UpdatedDate = DateTimeExtension.GetUTC();

            var connectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new DaftarResiManager(connectionString);
            // The record is looked up by the ID in the payload before the update, so a caller
            // cannot change a receipt owned by another member.
            var existing = await manager.GetDaftarResiAsync(value.DaftarResi.DaftarResiID);
            if (existing != null && existing.MemberID != currentUser.MemberID)
            {
                throw new ApiException("Bad Request");
            }
            await manager.UpdateDaftarResiAsync(value);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<DaftarResiUpdate>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// The route has no {id} placeholder, so Web API binds the simple int id from the query
        /// string, for example ?id=5.
        /// </summary>
        [Route("")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<string>))]
        public async Task<IHttpActionResult> DeleteDaftarResi(int id)
        {
            var resp = new ApiResponse<string>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new DaftarResiManager(connectionString);
            // The delete goes through the same ownership check as update.
            var existing = await manager.GetDaftarResiAsync(id);
            if (existing != null && existing.MemberID != currentUser.MemberID)
            {
                throw new ApiException("Bad Request");
            }
            await manager.DeleteDaftarResiAsync(id);
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarResi>))]
        public async Task<IHttpActionResult> GetDaftarResiById(int id)
        {
            var resp = new ApiResponse<DaftarResiView>();
            // An id of 0 is rejected before any database access.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var connectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new DaftarResiManager(connectionString);
            var rslt = await manager.GetDaftarResiAsync(id);
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // If no record exists, rslt is null. The reply is then 200 with null Data rather than
            // an error.
            if (rslt != null && rslt.MemberID != currentUser.MemberID)
            {
                throw new ApiException("Bad Request");
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = rslt;
            return new IDEActionResult<ApiResponse<DaftarResiView>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("import")]
        [HttpPost]
        public async Task<IHttpActionResult> ImportDaftarResi()
        {
            var resp = new ApiResponse<string>();
            // ScriptTimeout is in seconds, so 1200 gives a large import up to 20 minutes.
            HttpContext.Current.Server.ScriptTimeout = 1200;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var manager = new DaftarResiManager(connectionString);
            var request = HttpContext.Current.Request;
            string folderPath = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Upload/ExcelDaftarResi"));
            // The time is taken once, so every file in the request shares the same filename
            // timestamp and the same CreatedDate.
            DateTime now = DateTime.UtcNow;
            string msg = string.Empty;
            // jmlData counts rows queued for insert across all files. jmlMsg counts validation
            // messages and caps them at 10.
            int jmlData = 0, jmlMsg = 0;

            for (int fileInputIndex = 0; fileInputIndex < request.Files.Count; fileInputIndex++)
            {
                var fileInput = request.Files[fileInputIndex];
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                string extension = Path.GetExtension(fileInput.FileName);
                string dateNow = now.ToString("yyyyMMdd_HHmmss");
                // The pattern strips characters it does not allow, so "data 1.xlsx" becomes
                // "data1_yyyyMMdd_HHmmss.xlsx" with the timestamp filled in.
                string fileName = Regex.Replace(Path.GetFileNameWithoutExtension(fileInput.FileName), @"[^0-9a-zA-Z-_]+", "");
                string savedFileName = fileName + "_" + dateNow + extension;
                string fileSavePath = Path.Combine(folderPath, savedFileName);
                fileInput.SaveAs(fileSavePath);
                var excelHandler = new ExcelHandler();
                // The Excel file is parsed on a thread-pool thread. The DataTable must have
                // NomorResi, KodePaketProgram and Jumlah columns, because the indexers below read
                // them by name.
                DataTable dt = await Task.Run(() => excelHandler.Import(fileSavePath));

                var dtResi = new List<DaftarResi>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    // Row numbers in the messages are i + 1, so the first data row is reported as
                    // "Baris ke-1".
                    var noResi = dt.Rows[i]["NomorResi"].ToString();
                    var kodePaket = dt.Rows[i]["KodePaketProgram"].ToString();

                    // A count above zero means this receipt number already exists for the caller's
                    // member.
                    var cekResi = manager.AnyData(noResi, currentUser.MemberID);
                    if (cekResi > 0)
                    {
                        msg += $"<p>Baris ke-{(i + 1)} => Nomor Resi : {noResi} sudah ada ! </p>";
                        jmlMsg++;
                        // break only leaves this file's row loop. Later files are still saved and
                        // read, but no rows are queued for them because msg is no longer empty.
                        if (jmlMsg == 10)
                        {
                            break;
                        }
                    }

                    // The package code is optional. It is checked only when the cell is non-empty,
                    // and a count of zero means no matching package program for this member.
                    if (!string.IsNullOrEmpty(kodePaket))
                    {
                        var cekPaket = manager.AnyPaketProgram(kodePaket, currentUser.MemberID);
                        if (cekPaket == 0)
                        {
                            msg += $"<p>Baris ke-{(i + 1)} => Kode paket program : {kodePaket} tidak ditemukan ! </p>";
                            jmlMsg++;
                            if (jmlMsg == 10)
                            {
                                break;
                            }
                        }
                    }

                    // msg builds up across all rows and files. After the first failure, no later
                    // row is queued, even valid ones.
                    if (string.IsNullOrEmpty(msg))
                    {
                        // Imported rows are stored with StatusID 2. Convert.ToInt32 throws if the
                        // Jumlah cell is not numeric, which ends the whole request.
                        var data = new DaftarResi()
                        {
                            MemberID = currentUser.MemberID,
                            NomorResi = noResi,
                            Jumlah = Convert.ToInt32(dt.Rows[i]["Jumlah"]),
                            StatusID = 2,
                            CreatedBy = currentUser.UserID,
                            CreatedDate = now,
                            KodePaketProgram = kodePaket
                        };
                        dtResi.Add(data);
                        jmlData++;
                    }
                }

                // Each file is inserted as one batch only while no file so far has failed. Batches
                // already inserted for earlier files stay in place.
                if (string.IsNullOrEmpty(msg))
                {
                    await manager.CreateMultiDaftarResiAsync(dtResi);
                }
            }

            // On failure the body carries StatusCode 500 and the HTML-formatted messages, while
            // the HTTP status below stays 200.
            if (string.IsNullOrEmpty(msg))
            {
                resp.StatusCode = 200;
                resp.Message = $"Success import {jmlData} nomor resi baru !";
            }
            else
            {
                resp.StatusCode = 500;
                resp.Message = msg;
            }

            return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
