/*
 * Exposes gallery records and their image files over HTTP, scoping lookups by the caller's
 * MemberID from CustomAuthorize. Update, delete and upload first load the gallery through GetById
 * with that member ID and answer 404 when it is absent. Uploaded images are written to a
 * per-gallery folder under a configured base path. Each upload is recorded through the manager
 * with a generated unique ID, and GetImage later serves it by that ID as JPEG bytes. Deletes are
 * staged on the manager and committed by a following Save call, whose affected-row count decides
 * success.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Hangfire;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Transactions;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Description;
using TELVILIO.Common.Extension;

namespace TELVILIO.API.Controllers
{
    public class GaleriController : ApiController
    {
        /// <summary>
        /// Web API builds a new controller per request by default, so each request works with its
        /// own manager instance.
        /// </summary>
        private readonly GaleriManager galeriManager;
        public GaleriController()
        {
            galeriManager = new GaleriManager();
        }

        [Authorize]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<GaleriDTO>))]
        public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<GaleriDTO>>();
            // The filter only keeps positive GaleriID values. Member scoping comes from the
            // MemberID argument, not from this expression.
            System.Linq.Expressions.Expression<Func<GaleriDTO, bool>> where = m => m.GaleriID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            int totalRecords = 0, totalRecordsFiltered = 0;
            // The sort string joins column and direction with a space; for example, SortCol "Nama"
            // and SortDir "desc" give "Nama desc". The manager fills both totals through out
            // parameters. The synchronous call is run on a thread-pool task.
            var list = await Task.Run(() => galeriManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered));

            resp.StatusCode = 200;
            resp.Message = "Success";
            // The client gets the page it asked for plus both totals, which lets it compute page
            // counts.
            resp.Data = new ApiResponseList<GaleriDTO>()
            {
                Records = list,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<GaleriDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [Route("~/api/galeri/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<GaleriDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            var resp = new ApiResponse<GaleriDTO>();
            // Only 0 is rejected here; any other id, negatives included, goes to the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The lookup is member-scoped. Whatever GetById returns, null included, is placed in
            // Data with status 200.
            var data = await Task.Run(() => galeriManager.GetById(id, currentUser.MemberID));

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<GaleriDTO>))]
        public async Task<IHttpActionResult> Post([FromBody] GaleriDTO value)
        {
            var resp = new ApiResponse<GaleriDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Audit fields and ownership come from the authenticated user and overwrite whatever
            // the body carried.
            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            value.MemberID = currentUser.MemberID;

            // Create returns an affected-row count. Anything below 1 is turned into an
            // ApiException below instead of a response body.
            int result = await Task.Run(() => galeriManager.Create(value));

            if (result < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            // The success envelope carries no Data, so the created record is not echoed back.
            return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<GaleriDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] GaleriDTO value)
        {
            var resp = new ApiResponse<GaleriDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The existence check is member-scoped, so another member's gallery reads as not
            // found.
            var existingData = galeriManager.GetById(id, currentUser.MemberID);

            if (existingData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.NotFound);
            }            
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            // The ID is taken from the stored row, so the route id decides which gallery is
            // updated, whatever GaleriID the body holds.
            value.GaleriID = existingData.GaleriID;

            int result = await Task.Run(() => galeriManager.Update(value));

            if (result < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<GaleriDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            var resp = new ApiResponse<GaleriDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var existingData = galeriManager.GetById(id, currentUser.MemberID);

            if (existingData == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            // Delete only stages the removal. Save performs it and returns the row count checked
            // below, so the two calls must stay in this order.
            galeriManager.Delete(id);
            int result = await Task.Run(() => galeriManager.Save());

            if (result < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Authorize]
        [Route("api/galeri/{id:long}/files")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<List<GaleriFileDTO>>))]
        public async Task<IHttpActionResult> UploadFile(long id)
        {
            var resp = new ApiResponse<List<GaleriFileDTO>>();
            // Multipart files are read from the ASP.NET HttpContext's Request.Files, not from the
            // Web API request message.
            var httpRequest = HttpContext.Current;
            // With no files, the action stops before any gallery lookup or disk access.
            if (httpRequest.Request.Files.Count == 0)
            {
                resp.StatusCode = 400;
                resp.Message = "No file uploaded";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<GaleriFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Files are only accepted into a gallery that belongs to the caller's member.
            var existing = galeriManager.GetById(id, currentUser.MemberID);
            if (existing == null)
            {
                resp.StatusCode = 400;
                resp.Message = "Branch ID Not found";
                resp.Data = null;
                return new IDEActionResult<ApiResponse<List<GaleriFileDTO>>>(Request, resp, HttpStatusCode.NotFound);
            }

            var files = new List<GaleriFileDTO>();
            // Files are handled one at a time. If a later file fails the extension check, the
            // ApiException ends the request, but files saved by earlier iterations remain on disk.
            for (int i = 0; i < httpRequest.Request.Files.Count; i++)
            {
                HttpPostedFile file = httpRequest.Request.Files[i];

                if (file != null)
                {
                    // The base folder comes from the FileUploadImage setting, mapped from a
                    // virtual to a physical path. Files land in base/Galeri/GaleriID; gallery 12,
                    // for example, uses base\Galeri\12.
                    string path = HostingEnvironment.MapPath(ConfigurationManager.AppSettings["FileUploadImage"].ToString());
                    string folder = "Galeri";
                    string saveLocation = Path.Combine(path, folder, existing.GaleriID.ToString());

                    if (!Directory.Exists(saveLocation))
                    {
                        Directory.CreateDirectory(saveLocation);
                    }

                    // This holds only the extension, such as ".PNG", case preserved. It is both
                    // the input to the whitelist and the suffix of the saved name.
                    string filepath = Path.GetExtension(file.FileName);
                    if (!IsImageExtension(filepath))
                    {
                        throw new ApiException("Bad Request");
                    }
                    // The UTC timestamp is added to the original base name, so "photo.png" is
                    // saved as "photo_yyyyMMdd_HHmmss.png" with the actual digits filled in.
                    var time = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");

                    // The name comes from the client's FileName. Path.Combine then joins it under
                    // the gallery folder.
                    string newFileName = Path.GetFileNameWithoutExtension(file.FileName) + "_" + time + filepath;
                    string fileSavePath = Path.Combine(saveLocation, newFileName);

                    // Save file
                    file.SaveAs(fileSavePath);

                    // The "n" format gives 32 hex digits with no hyphens, uppercased here. This ID
                    // is appended to the ImageUriGaleri setting to form WebPath, and GetImage
                    // looks the file up by it.
                    string uniqueId = Guid.NewGuid().ToString("n").ToUpper();
                    // The manager returns the new row's ID. It is copied into a fresh DTO that
                    // mirrors the inserted values, and that DTO goes back to the client.
                    var insertedId = await Task.Run(() => galeriManager.CreateFileImage(new GaleriFileDTO()
                    {
                        GaleriID = existing.GaleriID,
                        Nama = newFileName,
                        UniqueID = uniqueId,
                        FilePath = fileSavePath,
                        WebPath = ConfigurationManager.AppSettings["ImageUriGaleri"] + uniqueId                        
                    }));

                    var item = new GaleriFileDTO()
                    {
                        GaleriFileID = insertedId,                        
                        GaleriID = existing.GaleriID,
                        Nama = newFileName,                                                
                        UniqueID = uniqueId,
                        FilePath = fileSavePath,
                        WebPath = ConfigurationManager.AppSettings["ImageUriGaleri"] + uniqueId
                    };
                    files.Add(item);
                }
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = files;
            // The HTTP status is 201 Created, while the envelope's own StatusCode stays 200.
            return new IDEActionResult<ApiResponse<List<GaleriFileDTO>>>(Request, resp, HttpStatusCode.Created);
        }

        /// <summary>
        /// The file is looked up by its unique ID, not by its numeric ID or gallery.
        /// </summary>
        [Route("api/galeri/image/{uniqueid}")]
        [HttpGet]
        public HttpResponseMessage GetImage(string uniqueid)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK);

            var data = galeriManager.GetFileImageByUniqueID(uniqueid);            

            // FileShare.Read lets other readers open the same file at the same time. The bytes are
            // copied into a byte array before the using block closes the stream.
            using (FileStream file = new FileStream(data.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Whatever the stored format, the image is decoded and re-encoded as JPEG. PNG
                // transparency is therefore lost, and a GIF keeps only one frame.
                Image raw = Image.FromStream(file);
                MemoryStream tempS = new MemoryStream();
                raw.Save(tempS, ImageFormat.Jpeg);
                response.Content = new ByteArrayContent(tempS.ToArray());
            }

            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");
            return response;
        }

        [Authorize]
        [Route("api/galeri/image/delete")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<GaleriDTO>))]
        public async Task<IHttpActionResult> DeleteImage(long id)
        {
            var resp = new ApiResponse<GaleriDTO>();
            var existingData = galeriManager.GetFileImageByID(id);
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Ownership is checked through the parent gallery. The file record must exist, and its
            // GaleriID must resolve to a gallery of the caller's member; otherwise the action
            // answers 404.
            if (existingData == null || galeriManager.GetById(existingData.GaleriID, currentUser.MemberID) == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.NotFound);
            }
            // As with gallery delete, DeleteImage stages the removal, and Save commits it and
            // supplies the count.
            galeriManager.DeleteImage(id);
            int result = await Task.Run(() => galeriManager.Save());

            if (result < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<GaleriDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// This is a case-insensitive whitelist on the extension alone: ".JPG" passes after
        /// lowering, and a null extension becomes empty and fails. The file content is not
        /// inspected.
        /// </summary>
        private static bool IsImageExtension(string ext)
        {
            return Array.IndexOf(new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }, (ext ?? string.Empty).ToLowerInvariant()) >= 0;
        }
    }    
}
