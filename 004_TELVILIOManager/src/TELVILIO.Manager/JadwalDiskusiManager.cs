/*
 * Reads, creates, updates and deletes JadwalDiskusi rows for one member through a single
 * TELVILIOEntities context owned by the instance. All is the shared base query: it limits rows to
 * one MemberID and projects them into JadwalDiskusiDTO, and GetById and GetByKeyword build on it.
 * Create and Update map DTOs onto entities with AutoMapper and write at once. Delete only marks
 * the row in the context, so Save or SaveAsync has to follow on the same instance.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Threading.Tasks;


namespace TELVILIO.Manager
{
    public class JadwalDiskusiManager
    {
        /// <summary>
        /// One context per manager instance, so entities tracked by Delete or Update stay in this
        /// context until a save on the same object.
        /// </summary>
        private readonly TELVILIOEntities context;

        public JadwalDiskusiManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// The query stays unexecuted until the caller enumerates or counts it. The referenced
        /// names in the projection (Pengajar, Cabang, Pelajaran, Siswa) are read inside the query
        /// rather than loaded afterwards.
        /// </summary>
        public IQueryable<JadwalDiskusiDTO> All(int memberID)
        {
            return context.JadwalDiskusis.Include("Siswa").Include("Pelajaran").Include("Cabang").Include("Pengajar")
                .Where(w => w.MemberID == memberID)
                .Select(s => new JadwalDiskusiDTO
                {
                    JadwalDiskusiID = s.JadwalDiskusiID,
                    CabangID = s.CabangID,
                    SiswaID = s.SiswaID,
                    PelajaranID = s.PelajaranID,
                    PengajarID = s.PengajarID,
                    Tema = s.Tema,
                    TanggalMulai = s.TanggalMulai,
                    TanggalSelesai = s.TanggalSelesai,
                    Keterangan = s.Keterangan,
                    NamaPengajar = s.Pengajar.Nama,
                    NamaCabang = s.Cabang.Nama,
                    NamaPelajaran = s.Pelajaran.Nama,
                    NamaSiswa = s.Siswa.Nama,
                    StatusID = s.StatusID,
                    Jenis = s.Jenis,
                    RatingPengajar = s.RatingPengajar,
                    CreatedBy = s.CreatedBy,
                    CreatedDate = s.CreatedDate,
                    UpdatedBy = s.UpdatedBy,
                    UpdatedDate = s.UpdatedDate
                });
        }

        public int Create(JadwalDiskusiDTO value)
        {
            // A new mapper configuration is built from MappingProfile on every call. The entity
            // gets whatever fields that profile maps from the DTO.
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile())).CreateMapper();
            JadwalDiskusi entity = mapper.Map<JadwalDiskusi>(value);
            // CreatedDate and UpdatedDate come from two separate UtcNow reads, so they can differ
            // by a few ticks.
            entity.CreatedDate = DateTime.UtcNow;
            entity.UpdatedDate = DateTime.UtcNow;
            context.JadwalDiskusis.Add(entity);
            // Returns the number of entries EF wrote. For a single insert this is normally 1.
            return Save();
        }

        public void Delete(long id)
        {
            // Find first checks entities already tracked by this context, then queries by key.
            var result = context.JadwalDiskusis.Find(id);
            if (result == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));

            // Only marks the entity as deleted. Nothing reaches the database until Save or
            // SaveAsync is called on this same instance.
            context.JadwalDiskusis.Remove(result);
        }
        public int Update(JadwalDiskusiDTO value)
        {
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile())).CreateMapper();
            // The lookup is by key alone, with no MemberID condition.
            var result = context.JadwalDiskusis.Find(value.JadwalDiskusiID);
            if (result == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.JadwalDiskusiID));

            // Copies the DTO onto the tracked entity in place, so the change tracker sees the
            // modified properties when Save runs.
            mapper.Map(value, result);

            result.UpdatedDate = DateTime.UtcNow;
            return Save();
        }

        public JadwalDiskusiDTO GetById(long id, int memberID)
        {
            // Returns null when the ID does not exist or belongs to another member, because All
            // has already filtered by memberID.
            var result = All(memberID).Where(c => c.JadwalDiskusiID == id).FirstOrDefault();

            return result;
        }

        public List<JadwalDiskusiDTO> GetByKeyword(System.Linq.Expressions.Expression<System.Func<JadwalDiskusiDTO, bool>> where,
            string order,
            int skip,
            int pageSize,
            int memberID,
            out int totalRecords,
            out int totalRecordsFiltered)
        {
            // totalRecords is the member's full row count before the caller's filter, and
            // totalRecordsFiltered is the count after it. Each Count is its own database query.
            totalRecords = All(memberID).Count();
            var model = (where == null) ? All(memberID) : All(memberID).Where(where);

            totalRecordsFiltered = model.Count();

            // optional: sort
            if (!string.IsNullOrWhiteSpace(order))
            {
                // System.Linq.Dynamic parses the order text as a property expression on the DTO,
                // for example "Tema desc".
                model = model.OrderBy(order);
            }
            else
            {
                // Without an order string, the highest JadwalDiskusiID comes first.
                model = model.OrderByDescending(c => c.JadwalDiskusiID);
            }

            // Paging happens after sorting, so skip 20 with pageSize 10 returns items 21 to 30 of
            // the sorted set.
            return model.Skip(skip).Take(pageSize).ToList();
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
