/*
 * Provides HTTP endpoints to list, fetch, update, delete and upload files linked to the caller's
 * member account, and to send a stored file back by its unique id. Most queries and writes go
 * through OtherFileManager with the member ID of the authenticated user, so results are limited to
 * that member. When the UsingRedis app setting is true, type lookups read from RedisService, and
 * deletes and uploads evict the cached entry for the affected type and member so the next read
 * reloads it. Uploads check content type, extension and size, save the file to disk under a
 * configured folder, then record a row with a generated unique id and a web path built from it.
 */
using TELVILIO.Addon;
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Transactions;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Hosting;

namespace TELVILIO.API.Controllers
{
    public class OtherFileController: ApiController
    {
        /// <summary>
        /// Both services are created in the constructor, and ASP.NET Web API builds a new
        /// controller for each request, so each request works with its own manager and Redis
        /// service instances.
        /// </summary>
        private readonly OtherFileManager otherFileManager;
        private readonly RedisService redisService;
        public OtherFileController()
        {
            otherFileManager = new OtherFileManager();
            redisService = new RedisService();
        }

        [Authorize]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<OtherFileDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<OtherFileDTO>>();

            // This predicate matches every row with a positive id, so no keyword filtering happens
            // here. Only sorting and paging from the request narrow the result.
            System.Linq.Expressions.Expression<Func<OtherFileDTO, bool>> where = c => c.OtherFileID > 0;
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            int totalRecords = 0,totalRecordsFiltered = 0;
            var res = await Task.Run(() =>
            {
                // The sort string is built by concatenation, for example SortCol "Nama" and
                // SortDir "desc" give "Nama desc". The two out counters are filled inside the
                // lambda and are read only after the await, when the task has finished.
                return otherFileManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<OtherFileDTO>()
            {
                Records = res,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<OtherFileDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<OtherFileDTO>))]
        [Route("api/otherfile/pengaturan")]
        public async Task<IHttpActionResult> GetPengaturanFile([FromUri] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<OtherFileDTO>>();
            // Only these four OtherFileType values are returned by this endpoint, and the list is
            // captured by the filter expression below.
            List<int> AllowType = new List<int>
            {
                ((int)OtherFileType.PengaturanGeneral),
                ((int)OtherFileType.PengaturanLogin),
                ((int)OtherFileType.PengaturanLaporan),
                (int)OtherFileType.WarmingUp,

            };
            System.Linq.Expressions.Expression<Func<OtherFileDTO, bool>> where = c => c.OtherFileID > 0 && AllowType.Contains(c.Type);
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            int totalRecords = 0, totalRecordsFiltered = 0;
            var res = await Task.Run(() =>
            {
                // Ordering and window are fixed: oldest first, the first 100 rows. The request's
                // paging values are not used for the query and are only echoed in the response.
                return otherFileManager.GetByKeyword(where, "CreatedDate asc", 0, 100, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<OtherFileDTO>()
            {
                Records = res,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<OtherFileDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<List<OtherFileDTO>>))]
        [Route("~/api/otherfile/type/{id}")]
        public async Task<IHttpActionResult> GetByType(int id)
        {
            var resp = new ApiResponse<List<OtherFileDTO>>();
            CurrentUser user = CustomAuthorize.GetCurrentUser(ActionContext);

            // Convert.ToBoolean returns false for a missing (null) setting, so the database path
            // is the default. A value other than "true" or "false" throws FormatException.
            bool ReqRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (ReqRedis)
            {
                // Both branches return the list for this type and the caller's member, one from
                // the Redis cache and one from the manager.
                resp.Data = await redisService.GetOtherFileType(id, user.MemberID);
            }
            else
            {
                resp.Data = otherFileManager.GetByType(id, user.MemberID);
            }
            
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<List<OtherFileDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<OtherFileDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] OtherFileDTO value)
        {
            var resp = new ApiResponse<OtherFileDTO>();

            // A null body, for example from an empty or unparsable JSON payload, is rejected
            // before any lookup.
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var user = CustomAuthorize.GetCurrentUser(ActionContext);
            // The lookup is scoped to the caller's member, so an id that belongs to another member
            // produces the same not-found response as a missing id.
            var existing = otherFileManager.GetById(id, user.MemberID);
            if (existing == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<OtherFileDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaited update. Without it, the scope would not flow across the await inside the
            // block.
            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The id, updater and member are overwritten with values from the route and the
                // authenticated user, so these fields in the body have no effect.
                value.OtherFileID = existing.OtherFileID;
                value.UpdatedBy = user.UserID;
                value.MemberID = user.MemberID;

                var res = await Task.Run(() => { return otherFileManager.Update(value); });
                // When zero rows are affected, the exception is thrown before Complete, so
                // disposing the scope rolls the transaction back.
                if (res < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<OtherFileDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [HttpDelete]
        [ResponseType(typeof(ApiResponse<OtherFileDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<OtherFileDTO>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var existing = otherFileManager.GetById(id, currentUser.MemberID);
            if (existing == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<OtherFileDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // Delete is followed by Save, and the count Save returns is taken as the number of
                // affected rows. Zero aborts before Complete.
                otherFileManager.Delete(id);
                var res = await Task.Run(() => { return otherFileManager.Save(); });
                if (res < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }

            // Cache eviction runs only after the transaction committed. It uses the Type read from
            // the row before deletion.
            bool ReqRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (ReqRedis)
            {
                redisService.DeleteOtherFileType(existing.Type, currentUser.MemberID);
            }
            
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<OtherFileDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [Route("api/otherfile/files")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<OtherFileDTO>>))]
        public async Task<IHttpActionResult> UploadFile()
        {
            var resp = new ApiResponse<List<OtherFileDTO>>();
            var httpContext = HttpContext.Current;

            // The request is rejected when no file parts are present, before the user or form data
            // are read.
            if (httpContext.Request.Files.Count == 0)
            {
                resp.StatusCode = 400;
                resp.Message = "No file uploaded";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<OtherFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }

            var files = new List<OtherFileDTO>();
            var user = CustomAuthorize.GetCurrentUser(ActionContext);

            NameValueCollection formData = httpContext.Request.Form;

            // Files are validated and stored one at a time. If a later file fails validation, the
            // earlier files in the same request are already saved on disk and recorded.
            for (int i = 0; i < httpContext.Request.Files.Count; i++)
            {
                var httpPostedFile = httpContext.Request.Files[i];
                if (httpPostedFile != null)
                {
                    //accept image & pdf
                    ValidateImagePdf(httpPostedFile);

                    // 500 KB here means 500 * 1024 = 512000 bytes.
                    ValidateSize(httpPostedFile, 500);

                    // Files from this endpoint are stored under the "OtherFile" subfolder.
                    var model = await UploadFile(httpPostedFile, formData, "OtherFile");
                    files.Add(model);
                }
            }

            resp.StatusCode = (int)System.Net.HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = files;

            return new IDEActionResult<ApiResponse<List<OtherFileDTO>>>(Request, resp, HttpStatusCode.Created);
        }

        [Authorize]
        [Route("api/otherfile/upload-image")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<OtherFileDTO>>))]
        public async Task<IHttpActionResult> UploadImage()
        {
            var resp = new ApiResponse<List<OtherFileDTO>>();
            var httpContext = HttpContext.Current;

            if (httpContext.Request.Files.Count == 0)
            {
                resp.StatusCode = 400;
                resp.Message = "No file uploaded";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<OtherFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }

            NameValueCollection formData = httpContext.Request.Form;

            // Only the first uploaded file is used. Any further files in the request are ignored.
            var httpPostedFile = httpContext.Request.Files[0];
            ValidateImage(httpPostedFile);
            ValidateSize(httpPostedFile, 500);
            // Images from this endpoint go under the "Profile" subfolder.
            var model = await UploadFile(httpPostedFile, formData, "Profile");

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new List<OtherFileDTO> { model };

            return new IDEActionResult<ApiResponse<List<OtherFileDTO>>>(Request, resp, HttpStatusCode.Created);
        }

        [Route("api/otherfile/{uniqueid}")]
        [HttpGet]
        public HttpResponseMessage GetImage(string uniqueid)
        {
            var resp = new HttpResponseMessage(HttpStatusCode.OK);
            // The lookup uses the unique id alone, with no member filter.
            var file = otherFileManager.GetByUniqueID(uniqueid);
         
            // Rows with FileType 1 or 25 are decoded and re-encoded as JPEG. Every other FileType
            // is sent back as a raw attachment download.
            if (file.FileType == 1 || file.FileType == 25)
            {
                string filePath = file.FilePath;

                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Image.FromStream decodes the stored bytes, and Save writes them out as JPEG
                    // whatever the source format was. A file that is not a decodable image makes
                    // FromStream throw.
                    System.Drawing.Image image = System.Drawing.Image.FromStream(fs);
                    MemoryStream ms = new MemoryStream();
                    image.Save(ms, ImageFormat.Jpeg);
                    byte[] ms1 = ms.ToArray();
                    resp.Content = new ByteArrayContent(ms1);
                }

                resp.Content.Headers.ContentType =
                     new MediaTypeHeaderValue("image/jpeg");
            }
            else
            {
                // The whole file is read into memory. The download filename comes from the stored
                // Nama, which includes the timestamp suffix.
                byte[] data = File.ReadAllBytes(file.FilePath);
                MemoryStream ms = new MemoryStream(data);
                resp.Content = new StreamContent(ms);
                resp.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                resp.Content.Headers.ContentDisposition.FileName = file.Nama;
                resp.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            return resp;
        }

        /// <summary>
        /// Saves one posted file to disk, creates its database row, and evicts the Redis cache for
        /// its type. It returns a small model with the name, unique id and web path.
        /// </summary>
        private async Task<OtherFileDTO> UploadFile(HttpPostedFile httpPostedFile, NameValueCollection formData, string folderName)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var result = new List<OtherFileDTO>();

            // The target folder is the mapped FileUploadImage setting combined with the subfolder
            // name. It is created on first use.
            string folderPath = Path.Combine(HostingEnvironment.MapPath(ConfigurationManager.AppSettings["FileUploadImage"].ToString()), folderName);
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            string ext = Path.GetExtension(httpPostedFile.FileName);
            string timeStamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
            // The timestamp goes between the base name and the extension, so "report.pdf" becomes
            // "report_<yyyyMMdd_HHmmss>.pdf". Two uploads with the same name in the same second
            // map to the same path.
            var newFileName = Path.GetFileNameWithoutExtension(httpPostedFile.FileName) + "_" + timeStamp + ext;
            string fileSavePath = Path.Combine(folderPath, newFileName);

            var uriOtherFile = ConfigurationManager.AppSettings["UriOtherFile"];

            httpPostedFile.SaveAs(fileSavePath);
            // The "n" format gives 32 hex digits with no hyphens, uppercased here. GetImage uses
            // this id to find the file.
            var uniqueId = Guid.NewGuid().ToString("n").ToUpper();

            var res = await Task.Run(() =>
            {
                return otherFileManager.Create(new OtherFileDTO
                {
                    Nama = newFileName,
                    Type = Convert.ToInt32(formData.Get("Type")),
                    FileType = otherFileManager.GetFileType(ext),
                    TargetUrl = formData.Get("TargetUrl"),
                    UniqueID = uniqueId,
                    FilePath = fileSavePath,
                    WebPath = uriOtherFile + uniqueId,
                    CreatedBy = currentUser.UserID,
                    MemberID = currentUser.MemberID
                });
            });

            // The returned model holds only these three fields. The id, type and paths of the
            // created row are not copied into it.
            var model = new OtherFileDTO
            {
                Nama = newFileName,
                UniqueID = uniqueId,
                WebPath = uriOtherFile + uniqueId
            };

            bool ReqRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);
            if (ReqRedis)
            {
                // The cached list for the uploaded Type and member is dropped so the next
                // GetByType call reloads it with the new file.
                redisService.DeleteOtherFileType(Convert.ToInt32(formData.Get("Type")), currentUser.MemberID);
            }

            return model;
        }

        private void ValidateImage(HttpPostedFile file)
        {
            // The content type comes from the client's multipart header and is lowercased before
            // the prefix check.
            string ext = file.ContentType.ToLower();
            if (!ext.StartsWith("image/"))
            {
                throw new ApiException("Anda mengirim file dengan tipe '" + ext + "'. Hanya file gambar yang diizinkan.");
            }
            List<string> validExtensions = new List<string> { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".svg" };
            // GetExtension returns an empty string for a name without an extension, and that empty
            // string is not in the list. The content type check and the extension check must both
            // pass.
            string fileExt = (Path.GetExtension(file.FileName) ?? "").ToLowerInvariant();
            if (!validExtensions.Contains(fileExt))
            {
                throw new ApiException("Ekstensi file '" + fileExt + "' tidak diizinkan. Hanya file gambar yang diizinkan.");
            }
        }

        private void ValidateImagePdf(HttpPostedFile file)
        {
            string ext = file.ContentType.ToLower();
            // This variant also accepts "application/pdf" in addition to any "image/" type.
            if (!ext.StartsWith("image/") && ext != "application/pdf")
            {
                throw new ApiException("Anda mengirim file dengan tipe '" + ext + "'. Hanya file gambar dan PDF yang diizinkan.");
            }
            List<string> validExtensions = new List<string> { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".svg", ".pdf" };
            string fileExt = (Path.GetExtension(file.FileName) ?? "").ToLowerInvariant();
            if (!validExtensions.Contains(fileExt))
            {
                throw new ApiException("Ekstensi file '" + fileExt + "' tidak diizinkan. Hanya file gambar dan PDF yang diizinkan.");
            }
        }

        private void ValidateSize(HttpPostedFile file, int maxSizeKB)
        {
            List<string> validContentTypes = new List<string> { "image/jpeg", "image/png", "image/gif", "image/bmp", "image/svg+xml" };

            // The limit is maxSizeKB * 1024 bytes, so with 500 a file of exactly 512000 bytes
            // passes and 512001 bytes is rejected.
            int maxFileSizeBytes = maxSizeKB * 1024; 
            if (file.ContentLength > maxFileSizeBytes)
            {
                throw new ApiException("Ukuran file maksimal yang diizinkan adalah 500 KB.");
            }
        }
    }
}
