/*
 * Provides member-scoped create, read, update and delete for Video records through an Entity
 * Framework context owned by each instance. Create and Update map a VideoDTO through the
 * AutoMapper profile and save at once. Delete only marks the entity, and it is persisted by a
 * later Save or SaveAsync on the same instance. All projects videos to VideoDTO as a query, which
 * GetById and GetByKeyword extend so that filtering, ordering and paging run in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TELVILIO.Common.Exceptions;
using AutoMapper;
using TELVILIO.Database;
using TELVILIO.Manager.Models;

namespace TELVILIO.Manager
{
    public partial class VideoManager
    {
        #region Variables

        /// <summary>
        /// Database Context Object
        /// </summary>
        private readonly Database.TELVILIOEntities context;
        #endregion

        #region Constructors

        /// <summary>
        /// No paramater intialization
        /// </summary>

        public VideoManager()
        {
            // One context per manager; pending changes from Delete live here until Save is called.
            context = new TELVILIOEntities();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Create record
        /// </summary>
        /// <param name="value">Model entity</param>
        /// <returns></returns>
        public int Create(VideoDTO value)
        {
            // Get data with mapper from view model to entity model
            var config = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile()));
            // A new mapper is configured on every call from the same profile.
            var mapper = config.CreateMapper();
            var entity = mapper.Map<Video>(value);

            // Insert extra column
            entity.CreatedDate = DateTime.UtcNow;
            // Separate UtcNow calls, so CreatedDate and UpdatedDate can differ by a few ticks.
            entity.UpdatedDate = DateTime.UtcNow;

            // Call entity to save in database
            context.Videos.Add(entity);

            // Save the changes in database
            return context.SaveChanges();
        }

        /// <summary>
        /// Delete record based on Id
        /// </summary>
        /// <param name="id">Primary</param>
        public void Delete(long id)
        {
            // Find checks entities already tracked by this context before querying the database.
            var entity = context.Videos.Find(id);

            if (entity == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            // Only marks the entity as deleted; nothing is written until Save or SaveAsync runs.
            context.Videos.Remove(entity);
        }

        /// <summary>
        /// Update record based on Id
        /// </summary>
        /// <param name="value">Model entity</param>
        public int Update(VideoDTO value)
        {
            var config = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile()));
            var mapper = config.CreateMapper();

            var entity = context.Videos.Find(value.VideoID);

            if (entity == null)
            {
                throw new ApiException($"Data with id:{value.VideoID} does not exists");
            }

            // Copies DTO values onto the tracked entity, so SaveChanges writes only what the
            // profile maps.
            mapper.Map(value, entity);

            // Set after mapping, so any UpdatedDate supplied in the DTO is overwritten.
            entity.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// Get all data as queryable
        /// </summary>
        /// <param name="memberID">Member</param>
        /// <returns></returns>
        public IQueryable<VideoDTO> All(int memberID)
        {
            // Stays IQueryable, so later Where, Count and paging become part of the SQL instead of
            // running in memory.
            return context.Videos.Where(w => w.MemberID == memberID).Select(c => new VideoDTO
            {
                VideoID = c.VideoID,
                PelajaranID = c.PelajaranID,
                PelajaranKode = c.Pelajaran.Kode,
                KelasID = c.KelasID,
                Judul = c.Judul,
                Deskripsi = c.Deskripsi,
                UrlCover = c.UrlCover,
                UrlFile = c.UrlFile,
                NamaKelas = c.Kela.Nama,
                NamaPelajaran = c.Pelajaran.Nama,
                MemberID = c.MemberID,
                CreatedBy = c.CreatedBy,
                CreatedDate = c.CreatedDate,
                UpdatedBy = c.UpdatedBy,
                UpdatedDate = c.UpdatedDate
            });
        }

        public VideoDTO GetById(long id, int memberID)
        {
            // Returns null both when the ID does not exist and when the video belongs to another
            // member.
            var result = All(memberID).Where(c => c.VideoID == id).FirstOrDefault();
            return result;
        }

        public List<VideoDTO> GetByKeyword(Expression<Func<VideoDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            // Counts all of the member's videos before the filter is applied.
            totalRecords = All(memberID).Count();

            var q = where == null ? All(memberID) : All(memberID).Where(where);
            // Counts after the filter but before paging.
            totalRecordsFiltered = q.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // The order string is parsed by System.Linq.Dynamic, for example "Judul desc".
                q = q.OrderBy(order);
            }
            else
            {
                // Without an order, newest videos come first; an ordering is needed before Skip in
                // Entity Framework.
                q = q.OrderByDescending(c => c.CreatedDate);
            }

            // With skip 10 and pageSize 10, items 11 to 20 are returned.
            return q.Skip(skip).Take(pageSize).ToList();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Persists pending changes on this instance's context, such as a removal marked by Delete.
        /// </summary>
        public int Save()
        {
            return context.SaveChanges();
        }

        public async Task<int> SaveAsync()
        {
            return await context.SaveChangesAsync();
        }

        #endregion

        #region Public Eksternal Methods

        public void Dispose()
        {
            // Only suppresses finalization for this instance; it does nothing with the context.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
