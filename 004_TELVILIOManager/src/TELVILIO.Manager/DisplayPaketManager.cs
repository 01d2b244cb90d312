/*
 * Manages display package records kept in a Mongo repository: it creates, updates and deletes
 * them, fetches one, and pages lists for owner and public views. Each method builds its own
 * AutoMapper mapper from MappingProfile and maps between the DTOs and the DisplayPaket entity.
 * Before writing, the name fields are filled from the enum ids. The list methods build a LINQ
 * predicate from the request filters, joined with And, and pass it to the repository's paged
 * query. The results and the record counts are then wrapped in an ApiResponse. One repository
 * instance, made in the constructor, serves every call.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TELVILIO.Mongo.Entities;

namespace TELVILIO.Manager
{
    public class DisplayPaketManager
    {
        /// <summary>
        /// Created by this class itself, not passed in, so each manager instance holds its own
        /// repository.
        /// </summary>
        private readonly TELVILIO.Mongo.Repositories.DisplayPaketRepository repository;

        public DisplayPaketManager()
        {
            repository = new TELVILIO.Mongo.Repositories.DisplayPaketRepository();
        }

        /// <summary>
        /// Membuat display paket baru
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<DisplayPaketDTO> Create(DisplayPaketDTO value)
        {
            // A new mapper configuration is built from MappingProfile on each call; no mapper is
            // kept between methods.
            IMapper mapper = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); }).CreateMapper();
            var insert = mapper.Map<DisplayPaket>(value);

            //populate some value here
            insert.JenisName = ((DisplayPaketJenisEnum)insert.JenisId).GetLabel();
            // Each name field is derived from its id by casting the id to its enum and reading
            // GetLabel, so the stored names follow the ids sent in the DTO rather than any names
            // the client supplied.
            insert.TipeProgramName = ((DisplayPaketProgramEnum)insert.TipeProgramId).GetLabel();
            insert.StatusName = ((DisplayPaketStatusEnum)insert.StatusId).GetLabel();
            // Both timestamps are taken in UTC when the record is first created.
            insert.CreatedDate = DateTime.UtcNow;
            insert.UpdatedDate = DateTime.UtcNow;

            // The DTO handed back is mapped from what the repository returns, not from the input
            // value.
            var create = await repository.Create(insert);

            return mapper.Map<DisplayPaketDTO>(create);
        }

        public async Task<bool> Delete(string id)
        {
            // The existence check comes first, so a missing id surfaces as an ApiException instead
            // of a false result from the repository.
            var getById = await repository.GetById(id);
            if (getById == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            // Returns the repository's own success flag.
            return await repository.Delete(id);
        }

        /// <summary>
        /// Memperbarui display paket yang sudah ada
        /// </summary>
        /// <param name="value"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        /// <exception cref="ApiException"></exception>
        public async Task Update(DisplayPaketUpdDTO value, CurrentUser currentUser)
        {
            IMapper mapper = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); }).CreateMapper();

            // Loads the stored entity or throws ApiException, so a missing id never creates a new
            // record.
            var getById = await repository.GetById(value.Id) ?? throw new ApiException($"Data with id:{value.Id} does not exists");

            // Copies the update DTO onto the loaded entity per MappingProfile; stored fields that
            // the profile does not map keep their existing values.
            mapper.Map(value, getById);

            //populate some value here
            getById.JenisName = ((DisplayPaketJenisEnum)getById.JenisId).GetLabel();
            // The names are recomputed after mapping so they match any ids the update changed.
            getById.TipeProgramName = ((DisplayPaketProgramEnum)getById.TipeProgramId).GetLabel();
            getById.StatusName = ((DisplayPaketStatusEnum)getById.StatusId).GetLabel();

            // Dereferences currentUser, so it must not be null.
            getById.UpdatedBy = currentUser.UserID;
            getById.UpdatedDate = DateTime.UtcNow;

            // Writes the whole modified entity back under the same id.
            await repository.Update(value.Id, getById);
        }


        /// <summary>
        /// Mengambil list display paket
        /// </summary>
        /// <param name="value"></param>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public async Task<ApiResponse<ApiResponseList<DisplayPaketPagedDTO>>> GetDisplayPaket(DisplayPaketRequest value, int memberId)
        {
            IMapper mapper = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); }).CreateMapper();
            ApiResponse<ApiResponseList<DisplayPaketPagedDTO>> response = new ApiResponse<ApiResponseList<DisplayPaketPagedDTO>>();

            // Every query is scoped to the given member; each filter below narrows it further with
            // And.
            Expression<Func<DisplayPaket, bool>> where = c => c.MemberID == memberId;

            // free text ( seach )
            if (!string.IsNullOrEmpty(value.Keyword))
            {
                where = where.And(q =>
                    q.JenisPaketName.ToLower().Contains(value.Keyword.ToLower()) ||
                    q.TipeProgramName.ToLower().Contains(value.Keyword.ToLower()) ||
                    q.NamaPaket.ToLower().Contains(value.Keyword.ToLower())
                    );
            }

            // Filters left null in the request are not applied, so an empty request returns every
            // record of the member.
            if (value.JenisId != null)
            {
                where = where.And(q => q.JenisId == value.JenisId);
            }

            if (value.TipeProgramId != null)
            {
                where = where.And(q => q.TipeProgramId == value.TipeProgramId);
            }

            if (value.StatusId != null)
            {
                where = where.And(q => q.StatusId == value.StatusId);
            }

            // Drops one record by id from the result, for example the record currently shown.
            if (!string.IsNullOrEmpty(value.ExcludeId))
            {
                where = where.And(q => q.Id != value.ExcludeId);
            }

            // Initialised because the compiler cannot tell that the lambda passed to Task.Run sets
            // these out values before they are read.
            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            // begin query
            var QueryData = await Task.Run(() => repository.GetPaged(where, memberId, value.Skip, value.PageSize, out totalRecords, out totalRecordsFiltered));
            // Maps the page of entities returned by GetPaged, which used Skip and PageSize to
            // select it.
            var map = mapper.Map<List<DisplayPaketPagedDTO>>(QueryData);

            response.StatusCode = 200;
            response.Message = "Success";
            // PageIndex is only echoed back from the request; the page actually fetched depends on
            // Skip.
            response.Data = new ApiResponseList<DisplayPaketPagedDTO>
            {
                Records = map,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return response;
        }
        /// <summary>
        /// Mengambil detail berdasarkan ID dari database
        /// </summary>
        /// <param name="id">ID dari entitas yang dicari</param>
        /// <param name="memberID">ID member pemilik data</param>
        /// <returns>Hasil pemetaan data berdasarkan ID</returns>
        public async Task<DisplayPaketDTO> GetById(string id, int memberID)
        {
            IMapper mapper = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); }).CreateMapper();

            // Scoped to the member, so another member's id yields no record.
            var getById = await repository.GetById(id, memberID);

            return mapper.Map<DisplayPaketDTO>(getById);
        }

        public async Task<DisplayPaketPublicDTO> GetPublicById(string id)
        {
            IMapper mapper = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); }).CreateMapper();

            // Looks the record up by id alone, with no member or status condition.
            var getById = await repository.GetById(id);

            return mapper.Map<DisplayPaketPublicDTO>(getById);
        }

        /// <summary>
        /// Mengambil list display paket publik
        /// </summary>
        /// <param name="value"></param>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public async Task<ApiResponse<ApiResponseList<DisplayPaketPublicDTO>>> GetPublicDisplayPaket(DisplayPaketRequest value, int memberId)
        {
            IMapper mapper = new MapperConfiguration(cfg => { cfg.AddProfile(new MappingProfile()); }).CreateMapper();
            ApiResponse<ApiResponseList<DisplayPaketPublicDTO>> response = new ApiResponse<ApiResponseList<DisplayPaketPublicDTO>>();

            // Public lists always require StatusId 2. A StatusId filter in the request is added
            // with And, so a request with StatusId 1 needs both 2 and 1 and returns no rows.
            Expression<Func<DisplayPaket, bool>> where = c => c.MemberID == memberId && c.StatusId == 2;

            // free text ( seach )
            if (!string.IsNullOrEmpty(value.Keyword))
            {
                where = where.And(q =>
                    q.JenisPaketName.ToLower().Contains(value.Keyword.ToLower()) ||
                    q.NamaPaket.ToLower().Contains(value.Keyword.ToLower()) ||
                    q.TipeProgramName.ToLower().Contains(value.Keyword.ToLower())
                    );
            }

            if (value.JenisId != null)
            {
                where = where.And(q => q.JenisId == value.JenisId);
            }

            if (value.TipeProgramId != null)
            {
                where = where.And(q => q.TipeProgramId == value.TipeProgramId);
            }

            if (value.StatusId != null)
            {
                where = where.And(q => q.StatusId == value.StatusId);
            }

            if (!string.IsNullOrEmpty(value.ExcludeId))
            {
                where = where.And(q => q.Id != value.ExcludeId);
            }

            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            // begin query
            var QueryData = await Task.Run(() => repository.GetPaged(where, memberId, value.Skip, value.PageSize, out totalRecords, out totalRecordsFiltered));
            // Uses the public DTO mapping, so the records have the same shape as GetPublicById's
            // result.
            var map = mapper.Map<List<DisplayPaketPublicDTO>>(QueryData);

            response.StatusCode = 200;
            response.Message = "Success";
            response.Data = new ApiResponseList<DisplayPaketPublicDTO>
            {
                Records = map,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return response;
        }
    }
}
