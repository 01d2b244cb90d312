/*
 * Exposes HTTP endpoints for soal records, passing the authenticated caller's MemberID to every
 * manager query. Listing endpoints build a filter expression, run a paged manager query on a
 * worker thread, and wrap the rows and counts in an ApiResponseList. Create, bulk create and
 * update persist through SoalManager, then refresh the soal count for the PaketPelajaranID and
 * clear cached ujian data for the owning paket through DeleleteCacheUjianByPaketID. Delete
 * refreshes the count and removes the Redis soal entry. Further endpoints import a multipart
 * upload, export one PaketPelajaran's soal to an .xlsx download, and copy a batch template zip
 * into a named upload folder.
 */
using Dapper;
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;
using System.Web.Hosting;

namespace TELVILIO.API.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller except UploadSoal2, which opts out with
    /// AllowAnonymous.
    /// </summary>
    [Authorize]
    public class SoalController : ApiController
    {
        /// <summary>
        /// Created in the constructor, so each controller instance holds its own manager and
        /// service objects.
        /// </summary>
        private readonly SoalManager soalManager;
        private readonly PaketManager paketManager;
        private readonly CacheService cacheService;
        private readonly ImportService importService;
        private readonly RedisService redisService;
        public SoalController()
        {
            soalManager = new SoalManager();
            paketManager = new PaketManager();
            cacheService = new CacheService();
            importService = new ImportService();
            redisService = new RedisService();
        }
        /// <summary>
        /// Reads the paging and filter request from the query string and hands it to GetSoal.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SoalDTO>))]
        public async Task<IHttpActionResult> Get([FromUri]ApiRequestList value)
        {
            var test = await GetSoal(value);
            return test;
        }
        /// <summary>
        /// Same listing as Get, but the ApiRequestList is bound from the request body instead of
        /// the URI.
        /// </summary>
        [Route("api/soal/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            var test = await GetSoal(value);
            return test;
        }

        /// <summary>
        /// Same filter, sorting and paging steps as GetSoal; the only difference is that rows come
        /// from soalManager.GetSimple instead of GetByKeyword.
        /// </summary>
        [Route("api/soal/get-simple")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<KelasSesiDTO>))]
        public async Task<IHttpActionResult> GetTtanpaPertanyaanByMethodPost([FromBody] ApiRequestList value)
        {
            ApiResponse<ApiResponseList<SoalDTO>> resp = new ApiResponse<ApiResponseList<SoalDTO>>();
            #region Filter
            // Base predicate that the client filters are ANDed onto; when ToExpression returns
            // null, only SoalID > 0 applies.
            Expression<Func<SoalDTO, bool>> where = o => o.SoalID > 0;
            Expression<Func<SoalDTO, bool>> filterWhere = value.Filters.ToExpression<SoalDTO>();
            if (filterWhere != null)
            {
                where = where.And(filterWhere);
            }
            #endregion
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            #region Thread
            var result = await Task.Run(() =>
            {
                // Sort text joins column and direction with a space, e.g. SortCol "soalID" and
                // SortDir "ASC" give "soalID ASC". The two out counts are captured locals written
                // inside Task.Run and are read only after the await, so they hold the manager's
                // values when the response is built.
                var output = soalManager.GetSimple(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
                return output;
            });
            #endregion
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            // PageIndex and PageSize echo the request; the totals are the counts the manager
            // reported.
            resp.Data = new ApiResponseList<SoalDTO>()
            {
                Records = result,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<SoalDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        /// <summary>
        /// Shared body of Get and GetByMethodPost; filters are required in value, because
        /// value.Filters is read before any null check.
        /// </summary>
        private async Task<IHttpActionResult> GetSoal(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<SoalDTO>> resp = new ApiResponse<ApiResponseList<SoalDTO>>();
            #region Filter
            Expression<Func<SoalDTO, bool>> where = o => o.SoalID > 0;
            Expression<Func<SoalDTO, bool>> filterWhere = value.Filters.ToExpression<SoalDTO>();
            if (filterWhere != null)
            {
                where = where.And(filterWhere);
            }
            #endregion
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            #region Thread
            var result = await Task.Run(() =>
            {
                // Uses GetByKeyword with the combined predicate and the caller's MemberID; the
                // export endpoint calls the same method with its own predicate.
                var output = soalManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
                return output;
            });
            #endregion
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<SoalDTO>()
            {
                Records = result,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<SoalDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        [Route("~/api/soal/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SoalDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<SoalDTO> resp = new ApiResponse<SoalDTO>();
            // Only id 0 is rejected as a bad request; any other value, negative included, goes to
            // the lookup.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            #region Thread
            var result = await Task.Run(() =>
            {
                // The result goes into Data as returned, so a failed lookup still answers 200 with
                // whatever GetById gave back.
                var output = soalManager.GetById(id, currentUser.MemberID);
                return output;
            });
            #endregion
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = result;
            return new IDEActionResult<ApiResponse<SoalDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Creates one soal; runs the manager calls synchronously even though the method is async.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(ApiResponse<SoalDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] SoalDTO value)
        {
            ApiResponse<SoalDTO> resp = new ApiResponse<SoalDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Audit fields and MemberID are overwritten from the token, so whatever the client
            // sent for them is discarded.
            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            int save = soalManager.Create(value);
            // Create's return value is treated as a row count; zero or negative ends the request
            // with an ApiException before any count or cache update.
            if (save < 1)
            {
                throw new ApiException("No row affected");
            }
            // GetValueOrDefault turns a missing PaketPelajaranID into 0 for the count refresh.
            soalManager.UpdateCountSoal(value.PaketPelajaranID.GetValueOrDefault(), currentUser);
            // Looks up the paket that owns this PaketPelajaran so its cached ujian data can be
            // cleared after the new soal is saved.
            var paket = paketManager.GetPaketByPaketPelajaranID(value.PaketPelajaranID, currentUser.MemberID);
            DeleleteCacheUjianByPaketID(paket.PaketID,currentUser.MemberID);
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<SoalDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("~/api/soal/bulk")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<SoalDTO>))]
        public async Task<IHttpActionResult> PostBulk([FromBody] List<SoalDTO> values)
        {
            ApiResponse<SoalDTO> resp = new ApiResponse<SoalDTO>();
            // Both a null body and an empty list are rejected before touching the database.
            if (values == null || values.Count==0)
            {
                throw new ApiException("Bad Request");
            }
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The current user is passed whole to BulkInsert instead of being copied onto each
            // item here.
            int save = soalManager.BulkInsert(values, currentUser);
            if (save < 1)
            {
                throw new ApiException("No row affected");
            }
            // Only the first item's PaketPelajaranID drives the count refresh and the cache
            // clearing, so the batch is handled as belonging to one PaketPelajaran.
            soalManager.UpdateCountSoal(values[0].PaketPelajaranID.GetValueOrDefault(), currentUser);
            var paket = paketManager.GetPaketByPaketPelajaranID(values[0].PaketPelajaranID, currentUser.MemberID);
            DeleleteCacheUjianByPaketID(paket.PaketID, currentUser.MemberID);
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<SoalDTO>>(Request, resp, HttpStatusCode.OK);
        }
        [HttpPut]
        [ResponseType(typeof(ApiResponse<SoalDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] SoalDTO value)
        {
            ApiResponse<SoalDTO> resp = new ApiResponse<SoalDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Lookup is done with the caller's MemberID; when it yields null the request ends with
            // a 404 response, not an exception.
            var existing = soalManager.GetById(id, currentUser.MemberID);
            if (existing == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<SoalDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            // The key comes from the stored row, so a SoalID in the body cannot redirect the
            // update to another record. CreatedBy is left as sent.
            value.SoalID = existing.SoalID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            #region Thread
            var result = await Task.Run(() =>
            {
                var output = soalManager.Update(value);
                return output;
            });
            #endregion
            if (result < 1)
            {
                throw new ApiException("No row affected");
            }
            // The count refresh uses the stored row's PaketPelajaranID, while the paket whose
            // cache is cleared is looked up from the incoming value's PaketPelajaranID.
            soalManager.UpdateCountSoal(existing.PaketPelajaranID.GetValueOrDefault(), currentUser);
            var paket = paketManager.GetPaketByPaketPelajaranID(value.PaketPelajaranID, currentUser.MemberID);
            DeleleteCacheUjianByPaketID(paket.PaketID, currentUser.MemberID);
            // Removes the cached copy of this soal from Redis on every successful update,
            // independent of the UsingRedis setting.
            redisService.DeleteSoalBySoalID(id, currentUser.MemberID);
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<SoalDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("api/soal/upload/{id}")]
        public async Task<IHttpActionResult> UploadSoal(int id)
        {
            // Non-multipart bodies are refused with 415 before ImportService is called.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            // The import receives only the route id and the current user; its ApiResponse is
            // returned with HTTP 200 whatever StatusCode it carries.
            ApiResponse<SoalDTO> test = await importService.ImportSoal(id, CustomAuthorize.GetCurrentUser(ActionContext));
            return new IDEActionResult<ApiResponse<SoalDTO>>(Request, test, HttpStatusCode.OK);
        }
        /// <summary>
        /// Builds an .xlsx of one PaketPelajaran's soal, writes it to disk and returns it as a file
        /// download.
        /// </summary>
        [Route("api/soal/export/{id}")]
        [HttpPost]
        public HttpResponseMessage GetExcelMaterialReceiveItemDetail(long id)
        {
            var resp = new ApiResponse<string>();
            // A single page of up to 10000 rows ordered by soalID ascending stands in for the
            // whole set.
            ApiRequestList value = new ApiRequestList
            {
                PageSize = 10000,
                SortCol = "soalID",
                SortDir = "ASC"
            };
            #region Filter
            // Unlike the listing endpoints, no client filters and no SoalID > 0 base are applied;
            // the route id is matched against PaketPelajaranID.
            Expression<Func<SoalDTO, bool>> where = o => o.PaketPelajaranID == id;
            #endregion
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            List<SoalDTO> results;
            int totalRecords;
            int totalRecordsFiltered;
            #region MyRegion
            results = soalManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            #endregion

            // Twelve text columns, in the same order as the values written for each soal below.
            DataTable table = new DataTable("Export data");
            table.Columns.Add("Bab");
            table.Columns.Add("Pertanyaan");
            table.Columns.Add("Pilihan1");
            table.Columns.Add("Pilihan2");
            table.Columns.Add("Pilihan3");
            table.Columns.Add("Pilihan4");
            table.Columns.Add("Pilihan5");
            table.Columns.Add("Pilihan6");
            table.Columns.Add("Jawaban");
            table.Columns.Add("Pembahasan");
            table.Columns.Add("UrlVideo");
            table.Columns.Add("UrlPDF");
            // The first row added holds the column labels, so the sheet opens with a header line
            // ahead of the soal rows.
            table.Rows.Add(new object[] 
            {
                "Bab","Pertanyaan","Pilihan1","Pilihan2","Pilihan3","Pilihan4","Pilihan5","Pilihan6","Jawaban","Pembahasan","UrlVideo","UrlPDF"
            });
            foreach (var item in results)
            {
                table.Rows.Add(new object[]
                {
                    item.Bab,item.Pertanyaan,item.Pilihan1,item.Pilihan2,item.Pilihan3,item.Pilihan4,item.Pilihan5,item.Pilihan6,
                    item.Jawaban,item.Pembahasan,item.UrlVideo,item.UrlPDF
                });
            }
            // UTC timestamp in yyyyMMdd_HHmmss form plus a 32-character hex Guid keeps names
            // distinct when exports run in the same second; the name has no dot, so
            // GetFileNameWithoutExtension leaves it unchanged.
            string fileName = Path.GetFileNameWithoutExtension("Export_Soal_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString("n")) + ".xlsx"; ;
            // The generated file is kept under App_Data/Export/ExcelSoal; nothing here deletes it
            // after sending.
            string path = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Export/ExcelSoal"), fileName);
            DataSet ds = new DataSet("Export Data");
            ds.Tables.Add(table);
            ExcelHandler excel = new ExcelHandler();
            excel.ExportDataSetToExcel(ds, path);

            var result = new HttpResponseMessage(HttpStatusCode.OK);
            var fileinfo = new FileInfo(path);
            // The whole file is loaded into memory, and ContentLength is set from its size on
            // disk.
            byte[] ByteFile = File.ReadAllBytes(path);         
            var stream = new MemoryStream(ByteFile);
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentLength = fileinfo.Length;
            // Generic binary type plus an attachment disposition with the generated name makes
            // clients save the file, not display it.
            result.Content.Headers.ContentType =new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition=new ContentDispositionHeaderValue("attachment");
            result.Content.Headers.ContentDisposition.FileName = fileName;
            return result;
        }

        /// <summary>
        /// Deletes one soal owned by the caller; a missing row answers 404 without an exception.
        /// </summary>
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<SoalDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<SoalDTO> resp = new ApiResponse<SoalDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var existing = soalManager.GetById(id, currentUser.MemberID);
            if (existing == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<SoalDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            // Delete is followed by Save, and success is judged by Save's return value, so zero or
            // negative from Save raises an ApiException.
            soalManager.Delete(id);
            #region Thread
            var result = await Task.Run(() =>
            {
                var output = soalManager.Save();
                return output;
            });
            #endregion
            if (result < 1)
            {
                throw new ApiException("No row affected");
            }
            // Uses the stored row's PaketPelajaranID, since the deleted row can no longer be read;
            // the Redis entry for this soal is then removed.
            soalManager.UpdateCountSoal(existing.PaketPelajaranID.GetValueOrDefault(), currentUser);
            redisService.DeleteSoalBySoalID(id, currentUser.MemberID);
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<SoalDTO>>(Request, resp, HttpStatusCode.OK);
        }

        #region Upload Folder Soal
        /// <summary>
        /// Reachable without authentication; copies the batch format zip into an upload folder
        /// named by the route.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("api/soal/upload2/{folder}")]
        public async Task<IHttpActionResult> UploadSoal2(string folder)
        {
            // Rejects empty names, names with characters invalid in file names, and "." or "..",
            // so the combined path stays one level inside App_Data/Upload.
            if (string.IsNullOrEmpty(folder) || folder.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || folder == "." || folder == "..")
            {
                return BadRequest();
            }
            ZipImageHandler zipImage = new ZipImageHandler();
            string folderPath = Path.Combine(HostingEnvironment.MapPath("~/App_Data/Upload"));
            // Source is the fixed Format_Soal_Batch.zip in App_Data/Upload; the target is that
            // directory joined with the validated folder name.
            zipImage.CopyFiles(Path.Combine(folderPath, "Format_Soal_Batch.zip"), Path.Combine(folderPath, folder));
            string guid = Guid.NewGuid().ToString("n").ToUpper();
            // Returns an empty ApiResponse with HTTP 200 once the copy call completes.
            return new IDEActionResult<ApiResponse<SoalDTO>>(Request, new ApiResponse<SoalDTO>(), HttpStatusCode.OK);
        }
        #endregion

        #region Cache

        /// <summary>
        /// Clears cached ujian data for a paket, using the backend chosen by app settings.
        /// UsingRedis wins: when true, only Redis is cleared and the in-memory cache is skipped
        /// even if UsingCacheForUjian is true. Convert.ToBoolean turns a missing setting into
        /// false, while a value other than true or false throws FormatException. With UsingRedis
        /// false and UsingCacheForUjian true, only CacheService is cleared; with both false,
        /// nothing happens.
        /// </summary>
        private void DeleleteCacheUjianByPaketID(int paketID,int memberID)
        {
            bool usingCache = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);
            bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (usingRedis)
            {
                redisService.DeleleteCacheUjianByPaketID(paketID, memberID);
                return;
            }
            if (usingCache)
            {
                cacheService.DeleleteCacheUjianByPaketID(paketID, memberID);
            }
        }
        #endregion
    }
}
