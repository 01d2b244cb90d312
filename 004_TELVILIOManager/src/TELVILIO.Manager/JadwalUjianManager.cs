/*
 * Reads and writes exam schedules through one Entity Framework context that every method of the
 * instance shares. All and AllSimple return deferred queries, and the lookup, list and paging
 * methods build on them. Create and Update map a DTO onto an entity with AutoMapper, then work out
 * the start and end times before saving. Delete only marks a row for removal, so Save or SaveAsync
 * must follow it. MapJadwalUjianAbsensi adds the current student's latest attendance data to
 * schedules that have already been loaded.
 */
using AutoMapper;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Dynamic;

namespace TELVILIO.Manager
{
    public partial class JadwalUjianManager
    {
        /// <summary>
        /// One context per manager instance. Entities loaded by Find stay tracked here, so Update's
        /// changes and Delete's removal are written by the next SaveChanges on this same context.
        /// </summary>
        private readonly TELVILIOEntities context;

        public JadwalUjianManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Deferred query limited to one member. Names are read through navigation properties, so
        /// EF turns them into joins. Both the NamaX and the XNama fields get the same names.
        /// </summary>
        public IQueryable<JadwalUjianDTO> All(int memberID)
        {
            return context.JadwalUjians.Where(w => w.MemberID == memberID).Select(s => new JadwalUjianDTO
            {
                MemberID = s.MemberID,
                JadwalUjianID = s.JadwalUjianID,
                CabangID = s.CabangID,
                KelasSesiID = s.KelasSesiID,
                PaketID = s.PaketID,
                PengajarID = s.PengajarID,
                Sesi = s.Sesi,
                KodeKelas = s.KodeKelas,
                Program = s.Program,
                Durasi = s.Durasi,
                Tanggal = s.Tanggal,
                TanggalSelesai = s.TanggalSelesai,
                Jenis = s.Jenis,
                JenisWaktu = s.JenisWaktu,
                IsFullDay = s.IsFullDay,
                HideTimer = s.HideTimer,
                NamaPengajar = s.Pengajar.Nama,
                NamaPaket = s.Paket.Nama,
                NamaCabang = s.Cabang.Nama,
                NamaKelas = s.KelasSesi.Kela.Nama,
                PengajarNama = s.Pengajar.Nama,
                PaketNama = s.Paket.Nama,
                CabangNama = s.Cabang.Nama,
                KelasSesiNama = s.KelasSesi.Nama,
                TotalSiswa = s.Paket.TotalSiswa,
                Token = s.Token,
                LayoutUjian = s.LayoutUjian,
                UsePreventFraud = s.UsePreventFraud,
                UseRandomQuestion = s.UseRandomQuestion,
                CreatedBy = s.CreatedBy,
                CreatedDate = s.CreatedDate,
                UpdatedBy = s.UpdatedBy,
                UpdatedDate = s.UpdatedDate
            });
        }

        /// <summary>
        /// Inner join with Pakets, so a schedule whose PaketID matches no package is left out.
        /// There is no member filter here; callers such as GetSimpleById add it.
        /// </summary>
        public IQueryable<JadwalUjianDTO> AllSimple()
        {
            return context.JadwalUjians
                .Join(context.Pakets, s => s.PaketID, pk => pk.PaketID, (s, pk) => new JadwalUjianDTO
                {
                    MemberID = s.MemberID,
                    JadwalUjianID = s.JadwalUjianID,
                    CabangID = s.CabangID,
                    KelasSesiID = s.KelasSesiID,
                    PengajarID = s.PengajarID,
                    PaketID = s.PaketID,
                    JenisWaktu = s.JenisWaktu,
                    Jenis = s.Jenis,
                    Tanggal = s.Tanggal,
                    TanggalSelesai = s.TanggalSelesai,
                    Durasi = s.Durasi,
                    Sesi = s.Sesi,
                    IsFullDay = s.IsFullDay,
                    NamaPaket = pk.Nama,
                    CreatedBy = s.CreatedBy,
                    CreatedDate = s.CreatedDate,
                    UpdatedBy = s.UpdatedBy,
                    UpdatedDate = s.UpdatedDate,
                    TotalSiswa = pk.TotalSiswa,
                    HideTimer = s.HideTimer,
                    Token = s.Token,
                    UsePreventFraud = s.UsePreventFraud,
                    LayoutUjian = s.LayoutUjian,
                    UseRandomQuestion = s.UseRandomQuestion
                });
        }

        /// <summary>
        /// Maps the DTO to a new entity and gives CreatedDate and UpdatedDate the same UTC instant.
        /// It returns SaveChanges' count of written entries, which is 1 for a plain insert.
        /// </summary>
        public int Create(JadwalUjianDTO value)
        {
            var now = DateTime.UtcNow;
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });

            var mapper = config.CreateMapper();
            JadwalUjian entity = mapper.Map<JadwalUjian>(value);
            entity.CreatedDate = now;
            entity.UpdatedDate = now;

            // Must run after mapping, because it overwrites the mapped TanggalSelesai, and for
            // full-day exams the Tanggal too.
            entity = GenerateTanggaDanJam(entity);

            context.JadwalUjians.Add(entity);
            return context.SaveChanges();
        }

        /// <summary>
        /// Works out the exam window in the server's local time zone, then stores it back as UTC.
        /// For a full-day exam, the start becomes 00:00:01 on the start day and the end becomes
        /// 23:59:59 on the end day. Otherwise the end is the start plus Durasi minutes: 08:00 local
        /// with Durasi 90 gives 09:30 local. A null IsFullDay counts as false.
        /// </summary>
        private JadwalUjian GenerateTanggaDanJam(JadwalUjian jadwal)
        {
            var jadwalTanggal = jadwal.Tanggal.ToLocalTime();
            var jadwalTanggalSelesai = jadwal.TanggalSelesai.ToLocalTime();
            if (jadwal.IsFullDay.GetValueOrDefault())
            {
                jadwal.Tanggal = new DateTime(jadwalTanggal.Year, jadwalTanggal.Month, jadwalTanggal.Day, 0, 0, 1).ToUniversalTime();
                jadwal.TanggalSelesai = new DateTime(jadwalTanggalSelesai.Year, jadwalTanggalSelesai.Month, jadwalTanggalSelesai.Day, 23, 59, 59).ToUniversalTime();
            }
            else
            {
                jadwal.TanggalSelesai = jadwalTanggal.AddMinutes(jadwal.Durasi).ToUniversalTime();
            }
            return jadwal;
        }

        private string GenerateUniqueCode()
        {
            long baseTicks = new DateTime(2016, 1, 1).Ticks;
            long elapsed = DateTime.Now.Ticks - baseTicks;

            return elapsed.ToString("x");
        }

        /// <summary>
        /// Throws ApiException for an unknown id. The row is not deleted until Save or SaveAsync
        /// runs.
        /// </summary>
        public void Delete(long id)
        {
            JadwalUjian item = context.JadwalUjians.Find(id);

            if (item == null)
                throw new ApiException(String.Format("Data with id:{0} does not exists", id));

            context.JadwalUjians.Remove(item);
        }

        /// <summary>
        /// Finds the tracked entity and copies the DTO's values onto it. It then sets UpdatedDate
        /// and recomputes the exam window, so any TanggalSelesai the client sent is replaced.
        /// </summary>
        public int Update(JadwalUjianDTO value)
        {
            JadwalUjian item = context.JadwalUjians.Find(value.JadwalUjianID);

            if (item == null)
                throw new ApiException(String.Format("Data with id:{0} does not exists", value.JadwalUjianID));

            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfile());
            });
            var mapper = config.CreateMapper();
            mapper.Map(value, item);
            item.UpdatedDate = DateTime.UtcNow;
            item = GenerateTanggaDanJam(item);

            return context.SaveChanges();
        }

        public JadwalUjianDTO GetById(int id, int memberID)
        {
            // The member filter comes from All, so a schedule that belongs to another member
            // returns null.
            return All(memberID).Where(c => c.JadwalUjianID == id).FirstOrDefault();
        }

        public JadwalUjianDTO GetSimpleById(int id, int memberID)
        {
            return AllSimple().Where(c => c.JadwalUjianID == id && c.MemberID == memberID).FirstOrDefault();
        }

        /// <summary>
        /// Returns an empty DTO when the schedule is missing or belongs to another member.
        /// Otherwise JumlahSoal is the sum of question counts across the package's subjects, and ??
        /// 0 turns a null sum, as when the package has no rows, into zero.
        /// </summary>
        public JadwalUjianInfoDto GetInfoById(int id, int memberID)
        {
            var data = new JadwalUjianInfoDto();
            var item = context.JadwalUjians.Where(q => q.JadwalUjianID == id && q.MemberID == memberID).FirstOrDefault();
            if (item != null)
            {
                data.JumlahSoal = context.PaketPelajarans.Where(q => q.PaketID == item.PaketID).Sum(q => q.JumlahSoal) ?? 0;
            }

            return data;
        }

        public List<JadwalUjianDTO> GetListByPaketId(int id, int memberID)
        {
            return All(memberID)
                .Where(c => c.PaketID == id)                
                .ToList();
        }

        /// <summary>
        /// The caller's where filter runs first, then the keyword filter on the package name. The
        /// count is taken before ordering and paging. A non-blank order string is parsed by
        /// System.Linq.Dynamic; without one, the newest Tanggal comes first.
        /// </summary>
        public List<JadwalUjianDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<JadwalUjianDTO, bool>> where, string order, int skip, int pageSize, string keyword, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            var list = where == null ? All(memberID) : All(memberID).Where(where);

            if (!String.IsNullOrEmpty(keyword))
                list = list.Where(x => x.NamaPaket.Contains(keyword));

            totalRecordsFiltered = list.Count();
            totalRecords = totalRecordsFiltered;

            if (!String.IsNullOrWhiteSpace(order))
                list = list.OrderBy(order);
            else
                list = list.OrderByDescending(c => c.Tanggal);

            // Skip and Take need the ordering above, because Entity Framework does not allow
            // paging a query that has no order.
            return list.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// Fills in attendance fields for the current member and student, using one query for every
        /// schedule in the list. Schedules with no attendance row, or with an ID of 0 or less, keep
        /// their values unchanged. The same list instance is returned.
        /// </summary>
        public List<JadwalUjianDTO> MapJadwalUjianAbsensi(List<JadwalUjianDTO> list, int showPembahasanDays, CurrentUser currentUser)
        {
            var jadwalUjianIds = list.Where(q => q.JadwalUjianID > 0).Select(s => s.JadwalUjianID).ToList();
            // Groups rows by member, student and schedule, and keeps the one with the highest
            // JadwalUjianAbsensiID, which is the latest attempt.
            var absensis = context.JadwalUjianAbsensis.Where(q => q.MemberID == currentUser.MemberID && q.SiswaID == currentUser.SiswaID && jadwalUjianIds.Contains(q.JadwalUjianID))
                .GroupBy(q => new { q.MemberID, q.SiswaID, q.JadwalUjianID }).Select(g => g.OrderByDescending(x => x.JadwalUjianAbsensiID).FirstOrDefault()).ToList();

            if (list.Count > 0)
            {
                list.ForEach(item =>
                {
                    if (item.JadwalUjianID > 0)
                    {
                        var absensi = absensis.FirstOrDefault(q => q.JadwalUjianID == item.JadwalUjianID);
                        if (absensi != null)
                        {
                            item.JadwalUjianAbsensiID = absensi.JadwalUjianAbsensiID;
                            item.JadwalUjianAbsensiStartUjian = absensi.StartUjian;
                            item.JadwalUjianAbsensiEndUjian = absensi.EndUjian;
                            item.JadwalUjianAbsensiStatusID = absensi.StatusID;
                            item.JadwalUjianAbsensiSequence = absensi.Sequence;
                            // Discussion opens showPembahasanDays days after the recorded end.
                            // With an end at 10:00 UTC and 3 days, it shows from 10:00 UTC three
                            // days later. It stays false while EndUjian is null.
                            item.ShowPembahasan = item.JadwalUjianAbsensiEndUjian.HasValue && DateTime.UtcNow >= item.JadwalUjianAbsensiEndUjian.Value.AddDays(showPembahasanDays);
                        }
                    }

                });
            }

            return list;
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
