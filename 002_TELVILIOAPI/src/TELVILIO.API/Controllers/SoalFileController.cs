/*
 * Stores uploaded SoalFile attachments on disk, records them through SoalFileManager and serves
 * them back by a generated unique ID. UploadFile writes each posted file into a SoalFile folder
 * inside the directory named by the FileUploadImage app setting, using a new GUID as the file
 * name. It then creates a record whose WebPath is the UriSoalFile setting followed by that GUID.
 * The s/file and s/audio routes resolve the GUID back to its record, read FilePath from disk and
 * stream the bytes with a content type chosen from FileType. The listing and upload actions need
 * an authenticated caller and scope their calls by MemberID.
 */
using TELVILIO.API.Custom;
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
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    public class SoalFileController : ApiController
    {
        private readonly SoalFileManager SoalFileManager;
        public SoalFileController()
        {
            SoalFileManager = new SoalFileManager();
        }

        [Authorize]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<SoalFileDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            ApiResponse<ApiResponseList<SoalFileDTO>> resp = new ApiResponse<ApiResponseList<SoalFileDTO>>();

            // Matches every record with a positive ID; no keyword argument is passed, only
            // sorting, paging and MemberID.
            Expression<Func<SoalFileDTO, bool>> where = c => c.SoalFileID > 0;
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            var datas = await Task.Run(() => {
                return SoalFileManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<SoalFileDTO>()
            {
                Records = datas,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<SoalFileDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<List<SoalFileDTO>>))]
        [Route("~/api/Soalfile/type/{id}")]
        public async Task<IHttpActionResult> GetByType(int id)
        {
            ApiResponse<List<SoalFileDTO>> resp = new ApiResponse<List<SoalFileDTO>>();
            // Filters on Type equal to the route id, with a fixed CreatedDate ascending sort and a
            // page of skip 0, size 100, so at most the first 100 matches are requested; the counts
            // are filled but discarded.
            Expression<Func<SoalFileDTO, bool>> where = c => c.SoalFileID > 0 && c.Type == id;
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var datas = await Task.Run(() => {
                int totalRecords = 0;
                int totalRecordsFiltered = 0;
                return SoalFileManager.GetByKeyword(where, "CreatedDate asc", 0, 100, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = datas;
            return new IDEActionResult<ApiResponse<List<SoalFileDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [Route("api/Soalfile/files")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<SoalFileDTO>>))]
        public async Task<IHttpActionResult> UploadFile()
        {

            ApiResponse<List<SoalFileDTO>> resp = new ApiResponse<List<SoalFileDTO>>();
            // Files and form fields are read from System.Web's HttpContext.Current rather than
            // from the Web API request content.
            var httpContext = HttpContext.Current;

            // An empty upload returns early, before any directory is created or any record is
            // written.
            if (httpContext.Request.Files.Count == 0)
            {
                resp.StatusCode = 400;
                resp.Message = "No file uploaded";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<SoalFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }

            List<SoalFileDTO> files = new List<SoalFileDTO>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Type and TargetUrl are read once from the form and applied to every file in the
            // request.
            NameValueCollection formData = httpContext.Request.Form;

            int i = 0;
            while (i < httpContext.Request.Files.Count)
            {
                var file = httpContext.Request.Files[i];
                // Null entries are skipped, and i still advances, so the loop always ends.
                if (file != null)
                {
                    // The path is resolved on every iteration: the app-relative FileUploadImage
                    // setting is mapped to a physical folder and SoalFile is appended;
                    // CreateDirectory runs only when that folder is missing.
                    string actualPath = ConfigurationManager.AppSettings["FileUploadImage"].ToString();
                    string path = Path.Combine(HostingEnvironment.MapPath(actualPath), "SoalFile");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    string ext = Path.GetExtension(file.FileName);
                    string time = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
                    // The "n" format gives 32 hex digits without hyphens, upper-cased here; this
                    // is the UniqueID the download routes look up.
                    var uniqueId = Guid.NewGuid().ToString("n").ToUpper();
                    var newFileName = uniqueId + ext;

                    // The file is saved under the bare GUID with no extension; ext survives only
                    // in newFileName and in the FileType derived from it.
                    var fileSavePath = Path.Combine(path, uniqueId);
                    file.SaveAs(fileSavePath);

                    // In the stored record, Nama is the original name without its extension. Type
                    // comes from the form, where Convert.ToInt32 turns a missing value into 0 and
                    // throws FormatException on non-numeric text. FileType is derived from the
                    // extension by GetFileType.
                    var id = await Task.Run(() => {
                        return SoalFileManager.Create(new SoalFileDTO()
                        {
                            Nama = Path.GetFileNameWithoutExtension(file.FileName),
                            Type = Convert.ToInt32(formData.Get("Type")),
                            FileType = SoalFileManager.GetFileType(ext),
                            TargetUrl = formData.Get("TargetUrl"),
                            UniqueID = uniqueId,
                            FilePath = fileSavePath,
                            WebPath = ConfigurationManager.AppSettings["UriSoalFile"] + uniqueId,
                            CreatedBy = currentUser.UserID,
                            UpdatedBy = currentUser.UserID,
                            MemberID = currentUser.MemberID
                        });
                    });

                    // The returned DTO differs from the stored one: for an upload named soal1.png
                    // the record keeps Nama "soal1", while the response Nama is the GUID followed
                    // by ".png".
                    var fileDto = new SoalFileDTO()
                    {
                        Nama = newFileName,
                        UniqueID = uniqueId,
                        WebPath = ConfigurationManager.AppSettings["UriSoalFile"] + uniqueId
                    };

                    files.Add(fileDto);
                }

                i++;
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = files;
            // A successful upload answers HTTP 201 with one entry for each non-null file.
            return new IDEActionResult<ApiResponse<List<SoalFileDTO>>>(Request, resp, HttpStatusCode.Created);
        }

        /// <summary>
        /// Unlike the listing and upload actions, this route has no [Authorize] attribute.
        /// </summary>
        [Route("s/file/{uniqueid}")]
        [HttpGet]
        public HttpResponseMessage GetImage(string uniqueid)
        {
            var response = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            var file = SoalFileManager.GetByUniqueID(uniqueid);
            // FileType 1 and 25 are decoded with System.Drawing and re-encoded as JPEG, so the
            // response is image/jpeg whatever format was stored; the file stream closes once the
            // bytes have been copied into ByteArrayContent.
            if (file.FileType == 1 || file.FileType == 25)
            {
                using (FileStream fs = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var img = Image.FromStream(fs);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        img.Save(ms, ImageFormat.Jpeg);
                        response.Content = new ByteArrayContent(ms.ToArray());
                    }
                }
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            }
            else if (file.FileType == 5)
            {
                // content audio wav
                var bytes = File.ReadAllBytes(file.FilePath);
                // FileType 5 is read whole into memory and sent as a WAV attachment, whose
                // download name is Nama as UploadFile stored it, without an extension.
                var ms = new MemoryStream(bytes);
                response.Content = new StreamContent(ms);
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = file.Nama;
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("audio/wav");
            }
            else
            {
                // content application
                var bytes = File.ReadAllBytes(file.FilePath);
                // Any other FileType is sent as a generic octet-stream attachment, also named by
                // Nama without an extension.
                var ms = new MemoryStream(bytes);
                response.Content = new StreamContent(ms);
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                response.Content.Headers.ContentDisposition.FileName = file.Nama;
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }

            return response;
        }

        [Route("s/audio/{uniqueid}")]
        [HttpGet]
        public HttpResponseMessage GetAudio(string uniqueid)
        {
            var response = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            // Serves the file as audio/wav without checking FileType, and reads the whole file
            // into memory first.
            var file = SoalFileManager.GetByUniqueID(uniqueid);
            
            // content audio wav
            var bytes = File.ReadAllBytes(file.FilePath);
            var ms = new MemoryStream(bytes);
            response.Content = new StreamContent(ms);
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
            response.Content.Headers.ContentDisposition.FileName = file.Nama;
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("audio/wav");

            return response;
        }


    }
}
