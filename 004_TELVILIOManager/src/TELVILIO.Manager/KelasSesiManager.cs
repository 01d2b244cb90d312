/*
 * Manages class-session records scoped to one member ID, over a single Entity Framework context
 * held for the object's lifetime. Reads go through All, which projects rows into DTOs with names
 * taken from related tables; the lookup methods and the paged keyword search build on that query,
 * and can attach students fetched from SiswaManager. Create and Update reject duplicates, copy the
 * DTO onto an entity with AutoMapper and save. Delete only marks the row, so a later Save or
 * SaveAsync is needed.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public partial class KelasSesiManager
    {
        /// <summary>
        /// Every method shares this one context, so entities found, added or removed stay pending
        /// in it until a save.
        /// </summary>
        private readonly TELVILIOEntities context;
        private readonly SiswaManager siswaManager;

        public KelasSesiManager()
        {
            context = new TELVILIOEntities();
            siswaManager = new SiswaManager();
        }

        public IQueryable<KelasSesiDTO> All(int memberID)
        {
            // Returns a deferred query rather than loaded data, so callers' filtering, counting
            // and paging become part of the same SQL. NamaPengajar comes from a correlated
            // subquery and is null when no Pengajar matches.
            return context.KelasSesis.Where(w => w.MemberID == memberID).Select(c => new KelasSesiDTO
            {
                KelasSesiID = c.KelasSesiID,
                CabangID = c.CabangID,
                ProgramID = c.ProgramID,
                KelasID = c.KelasID,
                TahunAjaranID = c.TahunAjaranID,
                PengajarID = c.PengajarID,
                NamaPengajar = context.Pengajars.Where(p => p.PengajarID == c.PengajarID).Select(p => p.Nama).FirstOrDefault(),
                Nomor = c.Nomor,
                Nama = c.Nama,
                Kapasitas = c.Kapasitas,
                StatusID = c.StatusID,
                NamaCabang = c.Cabang.Nama,
                NamaProgram = c.Program.Nama,
                NamaTahunAjar = c.TahunAjaran.Tahun,
                NamaKelas = c.Kela.Nama,
                Semester = c.TahunAjaran.Semester,
                Kode = c.Kode,
                MemberID = c.MemberID,
                CreatedBy = c.CreatedBy,
                CreatedDate = c.CreatedDate,
                UpdatedBy = c.UpdatedBy,
                UpdatedDate = c.UpdatedDate
            });
        }

        public int Create(KelasSesiDTO value)
        {
            // Three uniqueness checks run within the same cabang and member: the same Kode, the
            // same Nomor in the same tahun ajaran and program, or the same Nama. Any match throws
            // before anything is added.
            var k = context.KelasSesis.FirstOrDefault(x => x.Kode == value.Kode && x.CabangID == value.CabangID
                && x.MemberID == value.MemberID);
            var k2 = context.KelasSesis.FirstOrDefault(x => x.TahunAjaranID == value.TahunAjaranID && x.Nomor == value.Nomor
                 && x.ProgramID == value.ProgramID && x.CabangID == value.CabangID && x.MemberID == value.MemberID);
            var k3 = context.KelasSesis.FirstOrDefault(x => x.Nama == value.Nama && x.CabangID == value.CabangID
                && x.MemberID == value.MemberID);
            if (k != null || k2 != null || k3 != null)
            {
                throw new ApiException(string.Format("Kelas sesi sudah ada!", value.Kode));
            }

            // The mapper configuration is built from MappingProfile on each call.
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<MappingProfile>()).CreateMapper();
            var entity = mapper.Map<KelasSesi>(value);
            // Both timestamps come from one creation step in UTC, so a new row starts with created
            // and updated dates set together.
            entity.CreatedDate = DateTime.UtcNow;
            entity.UpdatedDate = DateTime.UtcNow;

            context.KelasSesis.Add(entity);
            // Returns the number of state entries SaveChanges wrote.
            return context.SaveChanges();
        }

        public void Delete(long id)
        {
            // Find checks entities already tracked by the context before querying by key.
            var a = context.KelasSesis.Find(id);

            if (a == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));
            }

            // This only marks the entity as removed, and the row is deleted when Save or SaveAsync
            // runs.
            context.KelasSesis.Remove(a);
        }

        public int Update(KelasSesiDTO value)
        {
            // Unlike Create, this duplicate check covers only Kode within the member, and excludes
            // the record being updated.
            var cekData = context.KelasSesis.FirstOrDefault(x => x.KelasSesiID != value.KelasSesiID && x.Kode == value.Kode && x.MemberID == value.MemberID);

            if (cekData != null)
            {
                throw new ApiException(string.Format("Kelas sesi dengan kode {0} sudah ada!", value.Kode));
            }

            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<MappingProfile>()).CreateMapper();

            var a = context.KelasSesis.Find(value.KelasSesiID);

            if (a == null)
            {
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.KelasSesiID));
            }

            // Copies the DTO onto the tracked entity in place, so SaveChanges issues an update for
            // that row.
            mapper.Map<KelasSesiDTO, KelasSesi>(value,a);
            a.UpdatedDate = DateTime.UtcNow;
            return context.SaveChanges();
        }

        public KelasSesiDTO GetById(long id,int memberID, bool incluseSiswa = false)
        {
            // Because All filters by memberID, a record owned by another member yields null, the
            // same as a missing id.
            var data = All(memberID).Where(c => c.KelasSesiID == id).FirstOrDefault();
            if (data != null & incluseSiswa)
            {
                // Students are loaded by a separate call, and only when the caller asks for them.
                data.DataSiswa = siswaManager.GetByKelasSesiId(data.KelasSesiID,memberID);
            }

            return data;
        }

        public KelasSesiDTO GetByKode(string kode,int memberID, bool incluseSiswa = false)
        {
            // With no ordering, FirstOrDefault picks an unspecified row if several share the Kode.
            var data = All(memberID).Where(c => c.Kode == kode).FirstOrDefault();
            if (data != null & incluseSiswa)
            {
                data.DataSiswa = siswaManager.GetByKelasSesiId(data.KelasSesiID,memberID);
            }

            return data;
        }

        public KelasSesiDTO GetByNamaKelas(string nama,int memberID, bool incluseSiswa = false)
        {
            KelasSesiDTO data = All(memberID).Where(c => c.Nama == nama).FirstOrDefault();

            if (data != null && incluseSiswa)
            {
                data.DataSiswa = siswaManager.GetByKelasSesiId(data.KelasSesiID,memberID);
            }

            return data;
        }

        public List<KelasSesiDTO> GetByKeyword(Expression<Func<KelasSesiDTO, bool>> where, string order, int skip, int pageSize, int memberID,
          out int totalRecords, out int totalRecordsFiltered)
        {

            // Both totals are counted before paging: totalRecords over all of the member's rows,
            // and totalRecordsFiltered after the predicate. With skip 20 and pageSize 10, rows 21
            // to 30 of the filtered, ordered set are returned.
            totalRecords = All(memberID).Count();

            IQueryable<KelasSesiDTO> query = where == null ? this.All(memberID) : this.All(memberID).Where(where);
            totalRecordsFiltered = query.Count();

            if (!string.IsNullOrWhiteSpace(order))
            {
                // The order string is parsed at runtime by Dynamic LINQ, for example "Nama desc",
                // so an unknown property name fails only when this runs.
                query = query.OrderBy(order);
            }
            else
            {
                // Without an order string, the newest records come first.
                query = query.OrderByDescending(c => c.CreatedDate);
            }

            var getAll = query
                .Skip(skip)
                .Take(pageSize)
                .ToList();

            return getAll;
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
