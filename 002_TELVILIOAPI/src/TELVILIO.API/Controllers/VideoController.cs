/*
 * Exposes authorized HTTP endpoints to list, fetch, create, update and delete video records.
 * Reads, and the existence checks before writes, pass the caller's MemberID from
 * CustomAuthorize.GetCurrentUser. The three list endpoints all end in the private GetVideo, which
 * builds a LINQ predicate from the request's filters and keyword and asks VideoManager for one
 * page plus total counts. GetByMethodPost and GetByKelas first rewrite the filter list. The former
 * swaps a "kelasSesiID" filter for the matching "kelasID" found through KelasSesiManager. The
 * latter adds a "kelasID" filter for the class the current student belongs to.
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
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class VideoController : ApiController
    {
        private readonly VideoManager videoManager;
        private readonly KelasSesiManager kelasSesiManager;
        private readonly SiswaManager siswaManager;
        public VideoController()
        {
            this.videoManager = new VideoManager();
            this.kelasSesiManager = new KelasSesiManager();
            this.siswaManager = new SiswaManager();
        }

        /// <summary>
        /// Shared by every list endpoint: turns an ApiRequestList into a filtered, sorted, paged
        /// query and wraps the page with its counts in an ApiResponseList.
        /// </summary>
        private async Task<IHttpActionResult> GetVideo(ApiRequestList value)
        {
            ApiResponse<ApiResponseList<VideoDTO>> resp = new ApiResponse<ApiResponseList<VideoDTO>>();

            // Starting from a real predicate gives the optional filter and keyword conditions
            // something to be And-ed onto, and also drops any row whose VideoID is zero or less.
            System.Linq.Expressions.Expression<Func<VideoDTO, bool>> where = x => x.VideoID > 0;
            // When ToExpression returns null, the base predicate is used unchanged.
            var whereDynamic = value.Filters.ToExpression<VideoDTO>();
            if(whereDynamic != null)
            {
                where = where.And(whereDynamic);
            }

            // The keyword is matched as a substring of Judul; an empty or null keyword adds no
            // condition.
            if(string.IsNullOrEmpty(value.Keyword) == false)
            {
                where = where.And(x => x.Judul.Contains(value.Keyword));
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext); //Untuk multi-tenant

            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            // The sort clause is column and direction joined by a space, e.g. SortCol "Judul" and
            // SortDir "desc" give "Judul desc". The out counts are written inside the lambda and
            // read only after the await completes.
            var add = await Task.Run(() =>
            {
                return videoManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize,
                    currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });

            var q = add;
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<VideoDTO>
            {
                Records = q,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<VideoDTO>>>
                (Request, resp, System.Net.HttpStatusCode.OK);
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<VideoDTO>))]
        public async Task<IHttpActionResult> Get([FromUri]ApiRequestList value)
        {
            var add = await GetVideo(value);
            return add;
        }

        [HttpPost]
        [Route("api/video/get")]
        [ResponseType(typeof(ApiResponse<VideoDTO>))]
        public async Task<IHttpActionResult> GetByMethodPost([FromBody]ApiRequestList value)
        {

            // Only the first filter whose Field is exactly "kelasSesiID" is used; the match is
            // case-sensitive.
            var cekKelasSesi = value.Filters.Count > 0 ?  (value.Filters.FirstOrDefault(x => x.Field == "kelasSesiID")) : null;

            if (cekKelasSesi != null)
            {
               var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
                var q = await Task.Run(() =>
               {
                   return kelasSesiManager.GetById(Convert.ToInt64(cekKelasSesi.Value), currentUser.MemberID, false);
               });

                // If the session is not found, no kelasID filter is added, but the session filter
                // is still removed below, so the list is not narrowed by class.
                if(q!=null)
                {
                    value.Filters.Add(new ApiRequestFilter
                    {
                        Field = "kelasID",
                        Operator = "=="
                        ,
                        Value = q.KelasID

                    });
                }

                // Removing the session filter leaves only the derived kelasID condition for
                // GetVideo's ToExpression; FindIndex finds the same first match as above.
                var index = value.Filters.FindIndex(x => x.Field == "kelasSesiID");

                value.Filters.RemoveAt(index);
            }

            var add = await GetVideo(value);

            return add;
        }
        //Metode untuk memanggil List Video berdasarkan Kelas mana Siswa enroll

        [HttpPost]
        [Route("api/video/get-by-class")]
        [ResponseType(typeof(ApiResponse<VideoDTO>))]
        public async Task<IHttpActionResult> GetByKelas([FromBody]ApiRequestList value)
        {
            //Metode untuk memanggil List Video berdasarkan Kelas mana Siswa enroll

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // A caller without a SiswaID is passed as 0.
            var idKelas = siswaManager.GetKelasId(currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);

            // Appended to whatever filters the client sent, so GetVideo And-s the class
            // restriction with them.
            value.Filters.Add(new ApiRequestFilter
            {
                Field = "kelasID",
                Operator = "=="
                ,
                Value = idKelas
            });


            var add = await GetVideo(value);
            return add;
        }



        [Route("~/api/video/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<VideoDTO>))]
        public async Task<IHttpActionResult> GetById(long id)
        {
            ApiResponse<VideoDTO> resp = new ApiResponse<VideoDTO>();

            // Only zero is rejected; negative ids reach the manager.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            var add = await Task.Run(() =>
            {
                return videoManager.GetById(id, currentUser.MemberID);
            });

            var q = add;
            resp.StatusCode = 200;
            resp.Message = "Success";
            // There is no null check here, so whatever GetById returns, including null, is sent
            // with status 200.
            resp.Data = q;

            return new IDEActionResult<ApiResponse<VideoDTO>>
                (Request, resp, System.Net.HttpStatusCode.OK);
        }

        // POST api/video
        [HttpPost]
        [ResponseType(typeof(ApiResponse<VideoDTO>))]
        public async Task<IHttpActionResult> Post([FromBody]VideoDTO value)
        {
            ApiResponse<VideoDTO> resp = new ApiResponse<VideoDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // Audit fields and tenant are always taken from the caller, overriding any values in
            // the request body.
            value.CreatedBy = currentUser.UserID;
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;
            value.MemberID = currentUser.MemberID;

            var create = await Task.Run(() =>
            {
                return videoManager.Create(value);
            });

            var add = create;
            // Create's result is treated as an affected-row count; anything below 1 becomes an
            // error.
            if (add < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<VideoDTO>>
                (Request, resp, System.Net.HttpStatusCode.OK);
        }

        // PUT api/video/5
        [HttpPut]
        [ResponseType(typeof(ApiResponse<VideoDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody]VideoDTO value)
        {
            ApiResponse<VideoDTO> resp = new ApiResponse<VideoDTO>();

            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The lookup runs before the ID-consistency check, so a record missing from the
            // caller's tenant yields 404 even when the body's VideoID differs from the route id.
            var q = videoManager.GetById(id, currentUser.MemberID);

            if (q == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<VideoDTO>>(Request, resp, System.Net.HttpStatusCode.NotFound);

            }

            // The route id and the body's VideoID must agree, so the tenant check above covers the
            // record being updated.
            if (value.VideoID != id)
            {
                throw new ApiException("Bad Request");
            }

            // CreatedBy is not touched on update; only the updater and tenant are forced.
            value.UpdatedBy = currentUser.UserID;
            value.MemberID = currentUser.MemberID;


            var update = await Task.Run(() =>
            {
                return videoManager.Update(value);
            });

            var add = update;
            if (add < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<VideoDTO>>
                (Request, resp, System.Net.HttpStatusCode.OK);
        }

        // DELETE api/video/5
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<VideoDTO>))]
        public async Task<IHttpActionResult> Delete(long id)
        {
            ApiResponse<VideoDTO> resp = new ApiResponse<VideoDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The tenant-scoped existence check is the only member check, because Delete below
            // takes just the id.
            var q = videoManager.GetById(id, currentUser.MemberID);

            if (q == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<VideoDTO>>(Request, resp, System.Net.HttpStatusCode.NotFound);

            }

            // Delete only stages the removal; Save must follow to persist it, and its return value
            // is the count checked next.
            videoManager.Delete(id);

            var save = await Task.Run(() =>
            {
                return videoManager.Save();
            });

            var add = save;
            if (add < 1)
            {
                throw new ApiException("No row affected");
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<VideoDTO>>
                (Request, resp, System.Net.HttpStatusCode.OK);
        }
    }
}
