/*
 * Serves ebook records over Web API: paged and filtered listing, lookup by ID, create, update,
 * delete, attaching cover images or PDF files, and anonymous download of those files. The listing
 * endpoints all end in GetEbook, except getfolder. GetEbook builds one LINQ predicate from the
 * request filters, the keyword and, for callers with RoleCode "S", that caller's KelasSesi, then
 * passes it to EbookManager.GetByKeyword. The POST listing endpoints first turn a kelasSesiID
 * filter into a kelasID filter. Writes run in a TransactionScope that commits only when the
 * manager reports a result of at least 1. Uploads are saved to disk and recorded under a generated
 * unique ID, which GetImage and GetFile later use to find the file again.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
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
using System.Transactions;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class EbookController : ApiController
    {
        /// <summary>
        /// Each manager is built in the constructor, so every controller instance, and so every
        /// request, gets its own set.
        /// </summary>
        private readonly EbookManager ebookManager;
        private readonly KelasSesiManager kelasSesiManager;
        private readonly SiswaManager siswaManager;

        public EbookController()
        {
            this.ebookManager = new EbookManager();
            this.kelasSesiManager = new KelasSesiManager();
            this.siswaManager = new SiswaManager();
        }

        /// <summary>
        /// Shared listing path for Get and GetByMethodPost. It combines the base condition, the
        /// request filters, the keyword and the role restriction with And, then asks the manager
        /// for one page plus the total and filtered counts.
        /// </summary>
        private async Task<IHttpActionResult> GetEbook(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<EbookViewDTO>> resp = new ApiResponse<ApiResponseList<EbookViewDTO>>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The always-true-for-real-rows condition EbookID > 0 gives a non-null starting
            // expression for every later And, and it excludes rows whose ID is zero or negative.
            Expression<Func<EbookViewDTO, bool>> where = c => c.EbookID > 0;
            // When ToExpression yields null, the request filters add nothing and only the base
            // condition and later clauses apply.
            Expression<Func<EbookViewDTO, bool>> resultFilter = value.Filters.ToExpression<EbookViewDTO>();
            if (resultFilter != null)
                where = where.And(resultFilter);

            // A null or empty Keyword adds no condition; otherwise only ebooks whose Judul
            // contains the keyword are kept.
            if (!string.IsNullOrEmpty(value.Keyword))
            {
                where = where.And(x => x.Judul.Contains(value.Keyword));
            }

            // For RoleCode "S" the result is limited to the caller's KelasID, and within it to
            // ebooks with no KelasSesiID or with the caller's own KelasSesiID. If no KelasSesi is
            // found, no restriction is added. A null SiswaID is passed as 0.
            if (currentUser.RoleCode == "S")
            {
                var kelasSesi = siswaManager.GetKelasSesiBySiswa(currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);
                if (kelasSesi != null)
                {
                    where = where.And(q => q.KelasID == kelasSesi.KelasID && (q.KelasSesiID == null || q.KelasSesiID == kelasSesi.KelasSesiID));
                }
            }

            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            // The sort string is the column and direction joined by a space, e.g. SortCol "Judul"
            // and SortDir "desc" give "Judul desc". The two counts are written through out
            // parameters inside the Task.Run lambda and can be read once the await completes.
            var data = await Task.Run(() => ebookManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser, out totalRecords, out totalRecordsFiltered));

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<EbookViewDTO>()
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            // Wraps the response object with the request and the HTTP status to return.
            return new IDEActionResult<ApiResponse<ApiResponseList<EbookViewDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Binds the list request from the query string and reuses GetEbook unchanged, with no
        /// kelasSesiID rewrite.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(ApiResponse<EbookViewDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            return await GetEbook(value);
        }

        [Route("api/ebook/get")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<EbookViewDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody] ApiRequestList value)
        {
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Rewrites a kelasSesiID filter into a kelasID filter. For example, kelasSesiID 12
            // belonging to KelasID 3 becomes kelasID == 3. The KelasSesi lookup is limited to the
            // caller's MemberID.
            if (value.Filters.Count > 0)
            {
                var cekKelasSesi = value.Filters.FirstOrDefault(x => x.Field == "kelasSesiID");
                if (cekKelasSesi != null)
                {
                    // Convert.ToInt64 throws for a filter value that is not numeric, so such a
                    // request fails before any query runs.
                    var kelasSesi = await Task.Run(() => kelasSesiManager.GetById(Convert.ToInt64(cekKelasSesi.Value), currentUser.MemberID, false));
                    if (kelasSesi != null)
                    {
                        value.Filters.Add(new ApiRequestFilter()
                        {
                            Field = "kelasID",
                            Operator = "==",
                            Value = kelasSesi.KelasID
                        });
                    }
                    // The kelasSesiID filter is removed even when no KelasSesi was found, so an
                    // unknown session ID ends up adding no class condition. FindIndex returns the
                    // first match, the same entry FirstOrDefault found above, so only one such
                    // filter is removed.
                    var index = value.Filters.FindIndex(x => x.Field == "kelasSesiID");
                    value.Filters.RemoveAt(index);
                }
            }

            var res = await GetEbook(value);
            return res;
        }

        /// <summary>
        /// Applies the same kelasSesiID rewrite and filter predicate as the list endpoints, but
        /// with no keyword, no role restriction and no paging. GetByFolder receives the predicate
        /// and the caller's MemberID and returns PelajaranEbookDTO records.
        /// </summary>
        [Route("api/ebook/getfolder")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PelajaranEbookDTO>))]
        public async Task<IHttpActionResult> GetFolderByMethodPost([FromBody] ApiRequestList value)
        {
            ApiResponse<ApiResponseList<PelajaranEbookDTO>> resp = new ApiResponse<ApiResponseList<PelajaranEbookDTO>>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            if (value.Filters.Count > 0)
            {
                var cekKelasSesi = value.Filters.FirstOrDefault(x => x.Field == "kelasSesiID");
                if (cekKelasSesi != null)
                {
                    var kelasSesi = await Task.Run(() => kelasSesiManager.GetById(Convert.ToInt64(cekKelasSesi.Value), currentUser.MemberID, false));
                    if (kelasSesi != null)
                    {
                        value.Filters.Add(new ApiRequestFilter()
                        {
                            Field = "kelasID",
                            Operator = "==",
                            Value = kelasSesi.KelasID
                        });
                    }
                    var index = value.Filters.FindIndex(x => x.Field == "kelasSesiID");
                    value.Filters.RemoveAt(index);
                }
            }

            Expression<Func<EbookViewDTO, bool>> where = c => c.EbookID > 0;
            Expression<Func<EbookViewDTO, bool>> resultFilter = value.Filters.ToExpression<EbookViewDTO>();
            if (resultFilter != null)
                where = where.And(resultFilter);

            // Neither count is ever assigned, so TotalRecords and TotalRecordsFiltered are always
            // 0 in this response, and PageIndex and PageSize are only echoed back.
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            var data = await Task.Run(() => ebookManager.GetByFolder(where, currentUser.MemberID));

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Data = new ApiResponseList<PelajaranEbookDTO>()
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<PelajaranEbookDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// The ~ prefix makes this an absolute route. An id of 0 is rejected with an ApiException.
        /// The lookup is limited to the caller's MemberID, and whatever it returns is sent as Data
        /// with status OK.
        /// </summary>
        [Route("~/api/ebook/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<EbookViewDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<EbookViewDTO> resp = new ApiResponse<EbookViewDTO>();
            if (id == 0) throw new ApiException("Bad Request");

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var res = await Task.Run(() => ebookManager.GetById(id, currentUser.MemberID));

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = res;
            return new IDEActionResult<ApiResponse<EbookViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// CreatedBy and MemberID come from the authenticated user and overwrite any values in the
        /// body. The manager's return value is taken as the new EbookID.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(ApiResponse<EbookViewDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] EbookCreateDTO value)
        {
            ApiResponse<EbookViewDTO> resp = new ApiResponse<EbookViewDTO>();
            if (value == null) throw new ApiException("Bad Request");
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                value.CreatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var retVal = await Task.Run(() => ebookManager.Create(value));
                // Throwing here leaves the scope without Complete, so disposing it rolls back any
                // work enlisted in the transaction.
                if (retVal < 1)
                {
                    throw new ApiException("No row affected");
                }

                // Only the new EbookID is filled in the returned DTO; no other field is read back.
                resp.Data = new EbookViewDTO() { EbookID = retVal };

                // Complete must run before the using block ends; any exception before this line
                // leaves the transaction uncommitted.
                scope.Complete();
            }
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<EbookViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// The ebook is looked up for the caller's MemberID before the transaction begins, so an ID
        /// that does not exist for that member returns 404 without writing anything.
        /// </summary>
        [HttpPut]
        [ResponseType(typeof(ApiResponse<EbookViewDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] EbookUpdDTO value)
        {
            ApiResponse<EbookViewDTO> resp = new ApiResponse<EbookViewDTO>();
            if (value == null) throw new ApiException("Bad Request");

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var existing = ebookManager.GetById(id, currentUser.MemberID);
            if (existing == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<EbookViewDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                value.UpdatedBy = currentUser.UserID;
                // EbookID is taken from the stored record rather than from the body, so the route
                // id decides which row is updated.
                value.EbookID = existing.EbookID;
                var retVal = await Task.Run(() => ebookManager.Update(value));
                if (retVal < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<EbookViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Delete only stages the removal; Save runs inside the transaction and returns the count
        /// used to decide between commit and ApiException.
        /// </summary>
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<EbookViewDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<EbookViewDTO> resp = new ApiResponse<EbookViewDTO>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var existing = ebookManager.GetById(id, currentUser.MemberID);
            if (existing == null)
            {
                resp.StatusCode = (int)HttpStatusCode.NotFound;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<EbookViewDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                ebookManager.Delete(id);
                var retVal = await Task.Run(() => ebookManager.Save());
                if (retVal < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<EbookViewDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// The type in the route picks what is uploaded: 1 accepts image extensions for a cover, 2
        /// accepts only .pdf. Files are read from HttpContext.Current rather than bound as
        /// parameters. The checks run in order: any files present, a valid type, then the ebook
        /// exists for the caller's MemberID.
        /// </summary>
        [Route("api/ebook/{id:long}/{type:int}")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<EbookFileDTO>>))]
        public async Task<IHttpActionResult> UploadFile(long id, int type)
        {
            ApiResponse<List<EbookFileDTO>> resp = new ApiResponse<List<EbookFileDTO>>();

            var request = HttpContext.Current;

            if (request.Request.Files.Count == 0)
            {
                resp.StatusCode = (int)HttpStatusCode.BadRequest;
                resp.Message = "No file uploaded";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<EbookFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }
            if (type != 1 && type != 2)
            {
                resp.StatusCode = (int)HttpStatusCode.BadRequest;
                resp.Message = "Type can't blank";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<EbookFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var existing = ebookManager.GetById(id, currentUser.MemberID);
            if (existing == null)
            {
                resp.StatusCode = (int)HttpStatusCode.BadRequest;
                resp.Message = "Ebook ID Not found";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<EbookFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }

            var files = new List<EbookFileDTO>();
            for (int i = 0; i < request.Request.Files.Count; i++)
            {
                var file = request.Request.Files[i];
                if (file != null)
                {
                    // The extension is lowercased before the check, so ".PNG" passes. A name with
                    // no extension gives an empty string, which is rejected and ends the request
                    // at once.
                    var allowedExtensions = type == 1 ? new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" } : new[] { ".pdf" };
                    if (!allowedExtensions.Contains((Path.GetExtension(file.FileName) ?? string.Empty).ToLowerInvariant()))
                    {
                        resp.StatusCode = (int)HttpStatusCode.BadRequest;
                        resp.Message = "File type not allowed";
                        resp.Data = null;
                        return new IDEActionResult<ApiResponse<List<EbookFileDTO>>>(Request, resp, HttpStatusCode.BadRequest);
                    }
                    // DeleteFile is called with the ebook ID and type once for each file, before
                    // that file is written.
                    ebookManager.DeleteFile(id, type);
                    string pathSave = string.Empty;
                    string webPath = string.Empty;

                    if (type == 1)
                    {
                        // The folder is the mapped FileUploadEbook setting plus "cover" or "file"
                        // plus the EbookID, e.g. ebook 42 with type 1 gives <mapped
                        // root>\cover\42. The matching URI base setting is kept for WebPath.
                        pathSave = Path.Combine(HostingEnvironment.MapPath(ConfigurationManager.AppSettings["FileUploadEbook"].ToString()), "cover", existing.EbookID.ToString());
                        webPath = ConfigurationManager.AppSettings["ImageUriEbookCover"];
                    }
                    else if (type == 2)
                    {
                        pathSave = Path.Combine(HostingEnvironment.MapPath(ConfigurationManager.AppSettings["FileUploadEbook"].ToString()), "file", existing.EbookID.ToString());
                        webPath = ConfigurationManager.AppSettings["ImageUriEbookFile"];
                    }

                    // Creates the per-ebook folder the first time a file of this type is uploaded
                    // for it.
                    if (!Directory.Exists(pathSave))
                    {
                        Directory.CreateDirectory(pathSave);
                    }

                    var extension = Path.GetExtension(file.FileName);
                    // A UTC timestamp in yyyyMMdd_HHmmss form is appended to the original name, so
                    // "notes.pdf" becomes "notes_<timestamp>.pdf". This keeps repeat uploads of
                    // the same name apart unless they fall in the same second.
                    var dateTime = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
                    var newFileName = Path.GetFileNameWithoutExtension(file.FileName) + "_" + dateTime + extension;
                    string fileSavePath = Path.Combine(pathSave, newFileName);
                    file.SaveAs(fileSavePath);
                    // Format "n" gives 32 hex digits without hyphens, upper-cased here. This value
                    // is appended to the URI base to form WebPath, and GetImage and GetFile look
                    // records up by it.
                    var uniqueId = Guid.NewGuid().ToString("n").ToUpper();
                    var retVal = await Task.Run(() => ebookManager.CreateFileImage(new EbookFileDTO()
                    {
                        EbookID = existing.EbookID,
                        Type = type,
                        Nama = newFileName,
                        UniqueID = uniqueId,
                        FilePath = fileSavePath,
                        WebPath = webPath + uniqueId
                    }));
                    // The manager's return value is used as EbookFileID in the DTO sent back; the
                    // other fields repeat what was stored.
                    long id2 = retVal;
                    var tes = new EbookFileDTO()
                    {
                        EbookFileID = id2,
                        EbookID = existing.EbookID,
                        Type = type,
                        Nama = newFileName,
                        UniqueID = uniqueId,
                        FilePath = fileSavePath,
                        WebPath = webPath + uniqueId
                    };
                    files.Add(tes);
                }
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = files;
            return new IDEActionResult<ApiResponse<List<EbookFileDTO>>>(Request, resp, HttpStatusCode.Created);
        }

        /// <summary>
        /// Open to anonymous callers. It finds the stored file by unique ID and falls back to the
        /// UriDefaultImage path when that file is not on disk. The file is decoded with
        /// System.Drawing and re-encoded as JPEG, so PNG, GIF or BMP covers are all served as
        /// image/jpeg.
        /// </summary>
        [AllowAnonymous]
        [Route("api/ebook/cover/{uniqueid}")]
        [HttpGet]
        public HttpResponseMessage GetImage(string uniqueid)
        {
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK);

            var image = ebookManager.GetFileImageByUniqueID(uniqueid);

            if (!File.Exists(image.FilePath))
                image.FilePath = ConfigurationManager.AppSettings["UriDefaultImage"];

            // FileShare.Read lets other requests read the same file at the same time.
            using (FileStream fileStream = new FileStream(image.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Image img = Image.FromStream(fileStream);

                MemoryStream memoryStream = new MemoryStream();

                img.Save(memoryStream, ImageFormat.Jpeg);

                // Image.FromStream needs its source stream open for as long as the image is used,
                // so encoding and copying the bytes happen inside the using block, before the file
                // stream is closed.
                httpResponseMessage.Content = new ByteArrayContent(memoryStream.ToArray());
            }
            httpResponseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");

            return httpResponseMessage;
        }

        /// <summary>
        /// Open to anonymous callers. It streams the stored file as application/pdf without loading
        /// it into memory. The FileStream is owned by the StreamContent and is closed when the
        /// response is disposed. A missing file makes File.OpenRead throw instead of falling back
        /// to a default.
        /// </summary>
        [AllowAnonymous]
        [Route("api/ebook/file/{uniqueid}")]
        [HttpGet]
        public HttpResponseMessage GetFile(string uniqueid)
        {
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK);

            var image = ebookManager.GetFileImageByUniqueID(uniqueid);
            var fileStream = File.OpenRead(image.FilePath);

            httpResponseMessage.Content = new StreamContent(fileStream);
            httpResponseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");

            return httpResponseMessage;
        }
    }
}
