/*
 * Provides member-scoped reading, paging, creation, updating and removal of syllabus records
 * through one data context owned by each instance. All builds an unexecuted query that projects
 * rows into DTOs, and GetById and GetByKeyword add filters onto it, so the work runs in the
 * database. Create and Update map DTOs with AutoMapper and commit at once. Delete only marks the
 * entity as removed, so Save or SaveAsync must be called afterwards to commit it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELVILIO.Database;
using TELVILIO.Common.Exceptions;
using TELVILIO.Manager.Models;

namespace TELVILIO.Manager
{
    public partial class SilabusManager
    {
        private readonly TELVILIOEntities context;
        public SilabusManager()
        {
            this.context = new TELVILIOEntities();
        }

        public IQueryable<SilabusDTO> All(int memberID)
        {
            // The class name comes from a correlated subquery on Kelas and is null when no class
            // matches. The subject name and code come through the Pelajaran navigation property.
            return this.context.Silabus.Where(w => w.MemberID == memberID).Select(c => new SilabusDTO
            {
                SilabusID = c.SilabusID,
                PelajaranID = c.PelajaranID,
                KelasID = c.KelasID,
                Nama = c.Nama,
                Keterangan = c.Keterangan,
                NamaKelas = this.context.Kelas.Where(k => k.KelasID == c.KelasID).Select(k => k.Nama).FirstOrDefault(),
                NamaPelajaran = c.Pelajaran.Nama,
                KodePelajaran = c.Pelajaran.Kode,
                MemberID = c.MemberID,
                CreatedBy = c.CreatedBy,
                CreatedDate = c.CreatedDate,
                UpdatedBy = c.UpdatedBy,
                UpdatedDate = c.UpdatedDate
            });
        }

        public int Create(SilabusDTO value)
        {
            // A new mapper configuration is built on every call, and MappingProfile decides which
            // DTO fields reach the entity.
            var data = new AutoMapper.MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            }).CreateMapper().Map<Database.Silabu>(value);
            data.CreatedDate = DateTime.UtcNow;
            data.UpdatedDate = DateTime.UtcNow;
            this.context.Silabus.Add(data);
            // Returns the number of state entries written, not the new record's ID.
            return this.context.SaveChanges();
        }
        public void Delete(long id)
        {
            var data = this.context.Silabus.Find(id);
            if (data == null)
                throw new ApiException($"Data with id:{id} does not exists");

            this.context.Silabus.Remove(data);
        }
        public int Update(SilabusDTO value)
        {
            var data = this.context.Silabus.Find(value.SilabusID);
            if (data == null)
                throw new ApiException($"Data with id:{value.SilabusID} does not exists");

            new AutoMapper.MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            }).CreateMapper().Map(value, data);
            data.UpdatedDate = DateTime.UtcNow;
            return this.context.SaveChanges();
        }
        public SilabusDTO GetById(long id, int memberID)
        {
            var datalist = All(memberID);
            return datalist.Where(c => c.SilabusID == id).FirstOrDefault();
        }
        public List<SilabusDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<SilabusDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            // The unfiltered count and the filtered count run as two separate queries against the
            // member's rows.
            totalRecords = All(memberID).Count();
            var datalist = where == null ? All(memberID) : All(memberID).Where(where);
            totalRecordsFiltered = datalist.Count();
            // Newest first, then paged; for example, skip 20 with pageSize 10 returns items 21 to
            // 30 of the filtered set.
            datalist = datalist.OrderByDescending(c => c.CreatedDate);
            return datalist.Skip(skip).Take(pageSize).ToList();
        }

        public int Save()
        {
            return context.SaveChanges();
        }

        public async Task<int> SaveAsync()
        {
            return await context.SaveChangesAsync();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
