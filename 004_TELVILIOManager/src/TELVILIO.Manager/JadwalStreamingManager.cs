/*
 * Manages JadwalStreaming rows for one member on a private TELVILIOEntities context, projecting
 * them into JadwalStreamingDTO with class, session and branch names. All supplies the
 * member-scoped query that GetById and GetByKeyword narrow further. Create and Update save
 * immediately. Delete only marks the entity for removal, and a later Save or SaveAsync on the same
 * instance writes it.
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
    public class JadwalStreamingManager
    {
        private readonly TELVILIOEntities context;
        public JadwalStreamingManager()
        {
            context = new TELVILIOEntities();
        }

        public IQueryable<JadwalStreamingDTO> All(int memberID)
        {
            // Both the branch ID and the branch name are reached through KelasSesi rather than a
            // column on JadwalStreaming, so they reflect the session's branch.
            return context.JadwalStreamings
                .Where(js =>js.MemberID == memberID)
                .Select(js => new JadwalStreamingDTO
                {
                    JadwalStreamingID = js.JadwalStreamingID,
                    Tipe = js.Tipe,
                    Judul = js.Judul,
                    KelasID = js.KelasID,
                    KelasNama = js.Kela.Nama,
                    KelasSesiID = js.KelasSesiID,
                    KelasSesiNama = js.KelasSesi.Nama,
                    TanggalMulai = js.TanggalMulai,
                    TanggalSelesai = js.TanggalSelesai,
                    Link = js.Link,
                    Materi = js.Materi,
                    StatusID = js.StatusID,
                    CreatedBy = js.CreatedBy,
                    CreatedDate = js.CreatedDate,
                    UpdatedBy = js.UpdatedBy,
                    UpdatedDate = js.UpdatedDate,
                    CabangID = js.KelasSesi.CabangID,
                    CabangNama = js.KelasSesi.Cabang.Nama,
                    NeedAbsensi = js.NeedAbsensi
                });
        }

        public int Create(JadwalStreamingDTO value)
        {
            // A single timestamp is captured so that CreatedDate and UpdatedDate are identical on
            // insert.
            var now = DateTime.UtcNow;
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile())).CreateMapper();
            // The mapper is rebuilt from MappingProfile on every call, and the entity receives
            // only what that profile maps.
            JadwalStreaming entity = mapper.Map<JadwalStreaming>(value);
            entity.CreatedDate = now;
            entity.UpdatedDate = now;
            context.JadwalStreamings.Add(entity);
            return context.SaveChanges();
        }

        public void Delete(long id)
        {
            var result = context.JadwalStreamings.Find(id);
            if (result == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", id));

            // The removal stays pending in this context until Save or SaveAsync runs on the same
            // instance.
            context.JadwalStreamings.Remove(result);
        }
        public int Update(JadwalStreamingDTO value)
        {
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile(new MappingProfile())).CreateMapper();
            // The lookup uses the key alone, with no member condition.
            var result = context.JadwalStreamings.Find(value.JadwalStreamingID);
            if (result == null)
                throw new ApiException(string.Format("Data with id:{0} does not exists", value.JadwalStreamingID));

            // Overwrites the tracked entity's properties in place, then stamps UpdatedDate after
            // the mapping so the mapped value does not replace it.
            mapper.Map(value, result);

            result.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        public JadwalStreamingDTO GetById(long id, int memberID)
        {
            // Yields null when the ID is unknown or belongs to another member.
            var result = All(memberID).Where(c => c.JadwalStreamingID == id).FirstOrDefault();

            return result;
        }

        public List<JadwalStreamingDTO> GetByKeyword(System.Linq.Expressions.Expression<System.Func<JadwalStreamingDTO, bool>> where,
            string order,
            int skip,
            int pageSize,
            string keyword,
            int memberID,
            out int totalRecords,
            out int totalRecordsFiltered)
        {
            // The caller's predicate is applied before the total is taken, so totalRecords already
            // reflects it. The keyword is the only thing that separates totalRecords from
            // totalRecordsFiltered.
            var model = (where == null) ? All(memberID) : All(memberID).Where(where);

            totalRecords = model.Count();
            if (!string.IsNullOrEmpty(keyword))
            {
                // A row matches when the keyword is a substring of Judul or of Materi. An empty or
                // null keyword skips this filter entirely.
                model = model.Where(x => x.Judul.Contains(keyword) || x.Materi.Contains(keyword));
            }

            totalRecordsFiltered = model.Count();

            // optional: sort
            if (!string.IsNullOrWhiteSpace(order))
            {
                // The order text is parsed by System.Linq.Dynamic against DTO property names, for
                // example "TanggalMulai desc".
                model = model.OrderBy(order);
            }
            else
            {
                // The default sort puts the most recently created schedules first.
                model = model.OrderByDescending(c => c.CreatedDate);
            }

            // Paging is applied to the sorted query. For example, skip 0 with pageSize 10 yields
            // the first ten rows.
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
