/*
 * Handles create, update, delete and lookup of Artikel documents through a single
 * ArtikelRepository, and converts between entities and DTOs with AutoMapper configured from
 * MappingProfile. On every write, the Jenis and Status names are recomputed from their numeric ids
 * so they stay in step with the ids, which lets keyword search match on the type name. Each method
 * builds its own mapper configuration, so calls do not share mapping state. The two list queries
 * build a LINQ filter from the request and pass it to a paged repository call. They return the
 * page together with its total counts, wrapped in an ApiResponse.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using TELVILIO.Mongo.Entities;
using TELVILIO.Mongo.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public class ArtikelManager
    {
        /// <summary>
        /// The only data access point, created in the constructor and shared by every method of
        /// this instance.
        /// </summary>
        private readonly ArtikelRepository repository;
        public ArtikelManager()
        {
            repository = new ArtikelRepository();
        }

        public async Task<ArtikelDTO> Create(ArtikelDTO value)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            IMapper mapper = config.CreateMapper();
            var request = mapper.Map<Artikel>(value);
            // Enum ToString stores the member name, or the number as text when the id is not a
            // defined member (JenisId 99 gives "99"), so an invalid id is stored rather than
            // rejected.
            request.JenisName = ((ArtikelJenisEnum)request.JenisId).ToString();
            request.StatusName = ((ArtikelStatusEnum)request.StatusId).ToString();
            request.CreatedDate = DateTime.UtcNow;
            request.UpdatedDate = DateTime.UtcNow;

            var result = await repository.Create(request);

            return mapper.Map<ArtikelDTO>(result);
        }

        public async Task<bool> Delete(string id)
        {
            // The existence check comes first so that an unknown id raises ApiException with the
            // id in the message, instead of passing the repository's delete result back.
            var artikel = await repository.GetById(id);
            if (artikel == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }
            return await repository.Delete(id);
        }

        public async Task Update(ArtikelUpdDTO value, CurrentUser currentUser)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            IMapper mapper = config.CreateMapper();
            var artikel = await repository.GetById(value.Id);

            if (artikel == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.Id));
            }

            // AutoMapper copies the update DTO onto the loaded entity in place, so fields the
            // profile leaves unmapped, such as CreatedDate, keep their stored values.
            mapper.Map(value, artikel);
            // The names are rederived after mapping because the update may have changed JenisId or
            // StatusId.
            artikel.JenisName = ((ArtikelJenisEnum)artikel.JenisId).ToString();
            artikel.StatusName = ((ArtikelStatusEnum)artikel.StatusId).ToString();
            artikel.UpdatedBy = currentUser.UserID;
            artikel.UpdatedDate = DateTime.UtcNow;

            await repository.Update(value.Id, artikel);
        }

        public async Task<ArtikelDTO> GetById(string id, int memberID)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            IMapper mapper = config.CreateMapper();
            // The lookup is also scoped by memberID, unlike GetPublicById, which finds the record
            // by id alone.
            var artikel = await repository.GetById(id, memberID);

            return mapper.Map<ArtikelDTO>(artikel);
        }

        public async Task<ArtikelPublicDTO> GetPublicById(string id)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            IMapper mapper = config.CreateMapper();
            var artikel = await repository.GetById(id);

            return mapper.Map<ArtikelPublicDTO>(artikel);
        }

        public async Task<ApiResponse<ApiResponseList<ArtikelPagedDTO>>> GetArtikel(ArtikelRequest value, int memberId)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            IMapper mapper = config.CreateMapper();
            var response = new ApiResponse<ApiResponseList<ArtikelPagedDTO>>();

            // Every list query starts scoped to the caller's member id, and the optional
            // conditions below are chained onto it with the And extension.
            Expression<Func<Artikel, bool>> where = c => c.MemberID == memberId;

            // Both sides are lowercased, so this is a case-insensitive substring match over title,
            // type name, author and each tag; keyword "berita" matches a Judul of "Berita Hari
            // Ini".
            if(!string.IsNullOrEmpty(value.Keyword))
            {
                where = where.And(q => q.Judul.ToLower().Contains(value.Keyword.ToLower()) ||
                                        q.JenisName.ToLower().Contains(value.Keyword.ToLower()) ||
                                        q.Penulis.ToLower().Contains(value.Keyword.ToLower()) ||
                                        q.Tags.Any(tag => tag.ToLower().Contains(value.Keyword.ToLower())));
            }

            if(value.JenisId != null)
            {
                where = where.And(q => (int?)q.JenisId == value.JenisId);
            }

            if (!string.IsNullOrEmpty(value.ExcludeId))
            {
                where = where.And(q => q.Id != value.ExcludeId);
            }

            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            // GetPaged returns its counts through out parameters, so it cannot be an async method,
            // and it is run on the thread pool; the two counts are read only after the await
            // completes.
            var result = await Task.Run(() => repository.GetPaged(where, memberId, value.Skip, value.PageSize,
                                                                    out totalRecords, out totalRecordsFiltered));

            // The repository result is mapped to paged DTOs, and the counts are passed through
            // unchanged next to the requested page index and size.
            var artikel = mapper.Map<List<ArtikelPagedDTO>>(result);

            response.StatusCode = (int)HttpStatusCode.OK;
            response.Message = "Success";
            response.Data = new ApiResponseList<ArtikelPagedDTO>
            {
                Records = artikel,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return response;
        }

        public async Task<ApiResponse<ApiResponseList<ArtikelPublicDTO>>> GetPublicArtikel(ArtikelRequest value, int memberId)
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            IMapper mapper = config.CreateMapper();
            var response = new ApiResponse<ApiResponseList<ArtikelPublicDTO>>();

            // Unlike GetArtikel, this query also keeps only records whose StatusId is 2.
            Expression<Func<Artikel, bool>> where = c => c.MemberID == memberId && c.StatusId == 2;

            if (!string.IsNullOrEmpty(value.Keyword))
            {
                where = where.And(q => q.Judul.ToLower().Contains(value.Keyword.ToLower()) ||
                                        q.JenisName.ToLower().Contains(value.Keyword.ToLower()) ||
                                        q.Penulis.ToLower().Contains(value.Keyword.ToLower()) ||
                                        q.Tags.Any(tag => tag.ToLower().Contains(value.Keyword.ToLower())));
            }

            if (value.JenisId != null)
            {
                where = where.And(q => (int?)q.JenisId == value.JenisId);
            }

            if (!string.IsNullOrEmpty(value.ExcludeId))
            {
                where = where.And(q => q.Id != value.ExcludeId);
            }

            int totalRecords = 0;
            int totalRecordsFiltered = 0;

            var result = await Task.Run(() => repository.GetPaged(where, memberId, value.Skip, value.PageSize,
                                                                    out totalRecords, out totalRecordsFiltered));

            // This is the same paging path as GetArtikel, but it maps to ArtikelPublicDTO, the
            // shape that GetPublicById also returns.
            var artikel = mapper.Map<List<ArtikelPublicDTO>>(result);

            response.StatusCode = (int)HttpStatusCode.OK;
            response.Message = "Success";
            response.Data = new ApiResponseList<ArtikelPublicDTO>
            {
                Records = artikel,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return response;
        }
    }
}
