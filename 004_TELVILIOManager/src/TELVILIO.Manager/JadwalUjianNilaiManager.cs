/*
 * Reads, summarises and resets exam score rows (JadwalUjianNilai) and their attendance records
 * (JadwalUjianAbsensi) for one member, through an Entity Framework context owned by the manager.
 * Read methods mostly build on the All projection, except GetByAbsensiId, which runs hand-written
 * SQL through Dapper on a separate connection. The reset methods stage removals and updates on the
 * shared context, run immediate raw deletes on temporary result tables through QueryHandler, and
 * call RawManager before committing. InsertFromKantongJson turns per-question answer entries into
 * one score row per subject. Delete and Insert only stage changes, so callers must call Save or
 * SaveAsync afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;
using Dapper;
using TELVILIO.Manager.Models;
using System.Threading.Tasks;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Exceptions;
using System.Linq.Dynamic;
using System.Data.SqlClient;

namespace TELVILIO.Manager
{
    /// <summary>
    /// Each instance creates and owns its own context, so every query and staged change here goes
    /// through that one unit of work.
    /// </summary>
    public class JadwalUjianNilaiManager
    {
        /// <summary>
        /// Shared by all methods; removals staged by one method are written by whichever Save or
        /// SaveChanges call comes next.
        /// </summary>
        private readonly TELVILIOEntities context;
        /// <summary>
        /// Used by the reset methods to call DeleteKantong.
        /// </summary>
        private readonly RawManager rawManager;

        public JadwalUjianNilaiManager()
        {
            context = new TELVILIOEntities();
            rawManager = new RawManager();
        }

        /// <summary>
        /// Returns a deferred query filtered to the member, so callers can add Where, OrderBy or
        /// paging and have it translated to SQL before anything runs; the subject name and student
        /// ID come through navigation properties.
        /// </summary>
        public IQueryable<JadwalUjianNilaiDTO> All(int memberID)
        {
            return from c in context.JadwalUjianNilais.Include("PaketPelajaran").Include("JadwalUjianAbsensi") 
                   where c.MemberID == memberID
                   select new JadwalUjianNilaiDTO
                   {
                       JadwalUjianNilaiID = c.JadwalUjianNilaiID,
                       JadwalUjianAbsensiID = c.JadwalUjianAbsensiID,
                       PaketPelajaranID = c.PaketPelajaranID,
                       NamaPelajaran = c.PaketPelajaran.Pelajaran.Nama,
                       Benar = c.Benar,
                       Salah = c.Salah,
                       Hasil = c.Hasil,
                       Passing = c.Passing,
                       Skor = c.Skor,
                       SiswaID = c.JadwalUjianAbsensi.SiswaID,
                       MemberID = c.MemberID,
                       CreatedBy = c.CreatedBy,
                       CreatedDate = c.CreatedDate,
                       UpdatedBy = c.UpdatedBy,
                       UpdatedDate = c.UpdatedDate,
                       Sequence = c.JadwalUjianAbsensi.Sequence
                   };
        }

        /// <summary>
        /// Composes on All, so the member filter still applies and an ID belonging to another
        /// member gives null.
        /// </summary>
        public JadwalUjianNilaiDTO GetById(long id, int memberID)
        {
            return All(memberID).Where(c => c.JadwalUjianNilaiID == id).FirstOrDefault();
        }

        /// <summary>
        /// Uses plain SQL rather than All so it can add Kosong, JumlahSoal and a computed
        /// PersentaseBenar; each column is aliased to the DTO property name so Dapper maps it by
        /// name.
        /// </summary>
        public List<JadwalUjianNilaiDTO> GetByAbsensiId(long jadwalUjianAbsensiId, int memberID)
        {
            // dont use "distinct" on query because it affected total score

            var sql = "SELECT  jun.[JadwalUjianNilaiID] AS [JadwalUjianNilaiID], ";
            sql += "jun.[JadwalUjianAbsensiID] AS [JadwalUjianAbsensiID],  ";
            sql += "jun.[PaketPelajaranID] AS [PaketPelajaranID],";
            sql += "p.[Nama] AS [NamaPelajaran], ";
            sql += "jun.[Benar] AS [Benar], ";
            sql += "jun.[Salah] AS [Salah], ";
            sql += "jun.[Hasil] AS [Hasil], ";
            sql += "jun.[Passing] AS [Passing], ";
            sql += "jun.[Skor] AS [Skor], ";
            sql += "jua.[SiswaID] AS [SiswaID], ";
            sql += "jun.[MemberID] AS [MemberID], ";
            sql += "jun.[Kosong], ";
            // Percentage of correct answers, e.g. Benar 30 with JumlahSoal 40 gives 30/40*100 =
            // 75.00; a package with zero questions yields 0 instead of dividing by zero.
            sql += "CASE WHEN pp.[JumlahSoal] = 0 THEN 0 ELSE (CAST(jun.[Benar] AS decimal(10,2)) / pp.[JumlahSoal]) * 100 END AS PersentaseBenar,";
            sql += "jua.[Sequence] AS [Sequence],pp.[JumlahSoal] ";
            // The nolock hints let this read run without waiting on locks held by concurrent
            // writes.
            sql += "FROM [dbo].[JadwalUjianNilai] (nolock) AS jun ";
            sql += "INNER JOIN [dbo].[PaketPelajaran] (nolock)  AS pp ON jun.[PaketPelajaranID] = pp.[PaketPelajaranID] ";
            sql += "INNER JOIN [dbo].[Pelajaran] (nolock)  AS p ON pp.[PelajaranID] = p.[PelajaranID] ";
            sql += "INNER JOIN [dbo].[JadwalUjianAbsensi] (nolock)  AS jua ON jun.[JadwalUjianAbsensiID] = jua.[JadwalUjianAbsensiID] ";
            sql += "WHERE jun.[MemberID] = @memberID AND jun.[JadwalUjianAbsensiID]  = @jadwalUjianAbsensiId";

            var temp = new List<JadwalUjianNilaiDTO>();

            // Opens a separate SqlConnection from the context's connection string, so changes
            // staged on the context but not yet saved are not visible here.
            using (var connection = new SqlConnection(context.Database.Connection.ConnectionString))
            {
                connection.Open();

                // Property names match the @memberID and @jadwalUjianAbsensiId placeholders, which
                // is how Dapper binds them.
                var data = new { memberID = memberID, jadwalUjianAbsensiId = jadwalUjianAbsensiId };

                temp = connection.Query<JadwalUjianNilaiDTO>(sql, data).ToList();
            }

            return temp;
        }

        /// <summary>
        /// Groups score rows per attendance ID and sums Skor, so each result only has
        /// JadwalUjianAbsensiID and Skor filled; IDs without any score rows do not appear.
        /// </summary>
        public List<JadwalUjianNilaiDTO> GetByAbsensiIds(List<int> jadwalUjianAbsensiIds, int memberID)
        {
            return (from s in context.JadwalUjianNilais.Include("PaketPelajaran").Include("JadwalUjianAbsensi")
                    where s.MemberID == memberID && jadwalUjianAbsensiIds.Contains(s.JadwalUjianAbsensiID)
                    group s by s.JadwalUjianAbsensiID into c
                    select new JadwalUjianNilaiDTO
                    {
                        JadwalUjianAbsensiID = c.Key,
                        Skor = c.Sum(x => x.Skor)
                    }).ToList();
        }

        /// <summary>
        /// Keeps only rows whose attendance Sequence is null or 1, so a retaken attempt with a
        /// higher Sequence is excluded.
        /// </summary>
        public List<JadwalUjianNilaiDTO> GetByPaketPelajaranIds(List<int> paketPelajaranIds, int memberID, List<int> siswaIds = null)
        {
            if (siswaIds != null)
            {
                // A null SiswaID is compared as 0, so such rows match only when siswaIds contains
                // 0.
                return All(memberID).Where(c => (c.Sequence == null || c.Sequence == 1) && paketPelajaranIds.Contains(c.PaketPelajaranID) && siswaIds.Contains(c.SiswaID ?? 0)).ToList();
            }
            else
            {
                return All(memberID).Where(c => (c.Sequence == null || c.Sequence == 1) && paketPelajaranIds.Contains(c.PaketPelajaranID)).ToList();
            }
        }

        /// <summary>
        /// Sums Skor over all rows for the given packages without the Sequence filter used by
        /// GetByPaketPelajaranIds.
        /// </summary>
        public double? GetSum(List<int> paketPelajaranIds, int memberID)
        {
            return (from c in context.JadwalUjianNilais.Include("PaketPelajaran").Include("JadwalUjianAbsensi")
                    where c.MemberID == memberID && paketPelajaranIds.Contains(c.PaketPelajaranID)
                    select c.Skor).Sum();
        }

        /// <summary>
        /// Groups the attendance rows of one schedule into a single group and divides the summed
        /// Skor by the row count; with no rows FirstOrDefault gives null and the method returns
        /// null.
        /// </summary>
        public int? GetAverage(int jadwalUjianId)
        {
            var query = (from jua in context.JadwalUjianAbsensis
                         where jua.JadwalUjianID == jadwalUjianId
                         group jua by new { jua.JadwalUjianID } into juaTemp
                         select new { average = (juaTemp.Sum(x => x.Skor) / juaTemp.Count()) })
                        .FirstOrDefault();
            return query != null ? query.average : default(int?);
        }

        /// <summary>
        /// Supports paged listing: totalRecords counts all rows of the member, totalRecordsFiltered
        /// counts after the optional where, then ordering and Skip/Take are applied.
        /// </summary>
        public List<JadwalUjianNilaiDTO> GetByKeyword(Expression<Func<JadwalUjianNilaiDTO, bool>> where, string order, int skip, int pageSize, string keyword, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            totalRecords = All(memberID).Count();

            var result = where == null ? All(memberID) : All(memberID).Where(where);

            totalRecordsFiltered = result.Count();

            if (!String.IsNullOrWhiteSpace(order))
            {
                // The order string is parsed by System.Linq.Dynamic, so it must name DTO
                // properties, e.g. "Skor desc".
                result = result.OrderBy(order);
            }
            else
            {
                // Without an order string the newest rows come first.
                result = result.OrderByDescending(c => c.CreatedDate);
            }

            return result.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// Returns false when the attendance row does not exist; otherwise clears its scores and
        /// either deletes the attendance or reopens it for another attempt.
        /// </summary>
        public bool ResetNilai(int jadwalUjianAbsensiID, bool deleteKantong = true)
        {
            var result = false;

            // Looks up by key only; the member used to filter score rows is taken from the
            // attendance row itself.
            var absen = context.JadwalUjianAbsensis.Find(jadwalUjianAbsensiID);
            if (absen != null)
            {
                var nilais = context.JadwalUjianNilais.Where(x => x.JadwalUjianAbsensiID == jadwalUjianAbsensiID && x.MemberID == absen.MemberID).ToList();
                if (nilais.Any())
                {
                    context.JadwalUjianNilais.RemoveRange(nilais);
                }

                // These raw deletes run at once on their own connection, before the score removals
                // above are committed by Save.
                QueryHandler.RunSQL("GlobalConnection", "DELETE FROM TempTryoutKuHasilPaket WHERE SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", new { SiswaID = absen.SiswaID, JadwalUjianID = absen.JadwalUjianID });
                QueryHandler.RunSQL("GlobalConnection", "DELETE FROM TempNilaiUjianUTBK WHERE MemberID=@MemberID and SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", new { SiswaID = absen.SiswaID, JadwalUjianID = absen.JadwalUjianID, MemberID = absen.MemberID });

                if (deleteKantong)
                {
                    // Null CreatedBy or MemberID are passed as 0.
                    rawManager.DeleteKantong(absen.JadwalUjianID, absen.CreatedBy ?? default(int), absen.MemberID ?? default(int));
                    context.JadwalUjianAbsensis.Remove(absen);
                    Save();
                }
                else
                {
                    // Keeps the attendance but clears the end time and duration, sets status 4 and
                    // counts one more retry; Save also commits the score removals.
                    absen.EndUjian = null;
                    absen.LamaPengerjaan = null;
                    absen.StatusID = 4;
                    absen.Retry = absen.Retry + 1;
                    absen.UpdatedDate = DateTime.UtcNow;
                    Save();
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Like ResetNilai but scoped to the caller's member, and it restarts the timer instead of
        /// deleting the attendance.
        /// </summary>
        public bool ResetWaktu(ResetNilaiRequest request, CurrentUser user)
        {
            var result = false;

            var absen = context.JadwalUjianAbsensis.FirstOrDefault(x => x.JadwalUjianAbsensiID == request.JadwalUjianAbsensiID && x.MemberID == user.MemberID);
            if (absen != null)
            {
                var nilais = context.JadwalUjianNilais.Where(x => x.JadwalUjianAbsensiID == request.JadwalUjianAbsensiID && x.MemberID == user.MemberID).ToList();
                if (nilais.Any())
                {
                    context.JadwalUjianNilais.RemoveRange(nilais);
                }

                QueryHandler.RunSQL("GlobalConnection", "DELETE FROM TempTryoutKuHasilPaket WHERE SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", new { SiswaID = absen.SiswaID, JadwalUjianID = absen.JadwalUjianID });
                QueryHandler.RunSQL("GlobalConnection", "DELETE FROM TempNilaiUjianUTBK WHERE MemberID=@MemberID and SiswaID=@SiswaID and JadwalUjianID=@JadwalUjianID", new { SiswaID = absen.SiswaID, JadwalUjianID = absen.JadwalUjianID, MemberID = absen.MemberID });

                // A null DeleteKantong is treated as false.
                if (request.DeleteKantong.GetValueOrDefault())
                {
                    rawManager.DeleteKantong(absen.JadwalUjianID, absen.CreatedBy ?? default(int), absen.MemberID ?? default(int));
                }

                var ujian = context.JadwalUjians.Find(absen.JadwalUjianID);

                absen.StartUjian = request.StartUjian ?? DateTime.UtcNow;
                // The end time is the start plus the schedule's Durasi in minutes, e.g. start
                // 08:00 with Durasi 90 gives 09:30.
                absen.EndUjian = absen.StartUjian.AddMinutes(ujian.Durasi);

                absen.LamaPengerjaan = null;
                // A NewStatusID of zero or less falls back to status 2.
                absen.StatusID = request.NewStatusID > 0 ? request.NewStatusID : 2;
                absen.Retry = absen.Retry + 1;
                absen.UpdatedDate = DateTime.UtcNow;
                absen.UpdatedBy = user.UserID;
                Save();

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Applies the ResetNilai-style reopen to every attendance of one schedule for the caller's
        /// member.
        /// </summary>
        public async Task ResetWaktuByJadwalUjianId(int jadwalUjianId, CurrentUser user)
        {

            var cnt = context.JadwalUjianAbsensis.Where(x => x.JadwalUjianID == jadwalUjianId && x.MemberID == user.MemberID).Count();
            // Counts first: more than 500 attendance rows or none at all raise an
            // ApplicationException and nothing is changed.
            if (cnt > 500)
            {
                throw new ApplicationException($"Pengerjaan sudah mencapai {cnt}, silahkan hubungi administrator");
            }
            else if (cnt == 0)
            {
                throw new ApplicationException($"Belum ada pengerjaan.");
            }
            else
            {
                var absens = context.JadwalUjianAbsensis.Where(x => x.JadwalUjianID == jadwalUjianId && x.MemberID == user.MemberID).ToList();
                var absenIds = absens.Select(q => q.JadwalUjianAbsensiID).ToList();
                // Score rows are matched by the collected attendance IDs and the member, so rows
                // of other members are left alone.
                var nilais = context.JadwalUjianNilais.Where(x => absenIds.Contains(x.JadwalUjianAbsensiID) && x.MemberID == user.MemberID).ToList();
                if (nilais.Any())
                {
                    context.JadwalUjianNilais.RemoveRange(nilais);
                }

                foreach (var item in absens)
                {
                    var ujian = context.JadwalUjians.Find(jadwalUjianId);

                    item.EndUjian = null;

                    item.LamaPengerjaan = null;
                    item.StatusID = 4;
                    item.Retry = item.Retry + 1;
                    item.UpdatedDate = DateTime.UtcNow;
                    item.UpdatedBy = user.UserID;
                    // The first save in the loop also commits the score removals staged above.
                    await context.SaveChangesAsync();
                }
            }

        }

        /// <summary>
        /// Deletes everything of one schedule for the caller's member: score rows, attendance rows,
        /// and the RawManager call, after the same 1 to 500 count check.
        /// </summary>
        public async Task ResetTotalByJadwalUjianId(int jadwalUjianId, CurrentUser user)
        {

            var cnt = context.JadwalUjianAbsensis.Where(x => x.JadwalUjianID == jadwalUjianId && x.MemberID == user.MemberID).Count();
            if (cnt > 500)
            {
                throw new ApplicationException($"Pengerjaan sudah mencapai {cnt}, silahkan hubungi administrator");
            }
            else if (cnt == 0)
            {
                throw new ApplicationException($"Belum ada pengerjaan.");
            }
            else
            {
                var absens = context.JadwalUjianAbsensis.Where(x => x.JadwalUjianID == jadwalUjianId && x.MemberID == user.MemberID).ToList();
                var absenIds = absens.Select(q => q.JadwalUjianAbsensiID).ToList();
                var nilais = context.JadwalUjianNilais.Where(x => absenIds.Contains(x.JadwalUjianAbsensiID) && x.MemberID == user.MemberID).ToList();
                if (nilais.Any())
                {
                    context.JadwalUjianNilais.RemoveRange(nilais);
                }

                // Uses the two-argument DeleteKantong with the member ID, unlike the
                // per-attendance resets.
                rawManager.DeleteKantong(jadwalUjianId, user.MemberID);

                context.JadwalUjianAbsensis.RemoveRange(absens);
                // Score and attendance removals are committed together in this one save.
                await context.SaveChangesAsync();
            }

        }

        /// <summary>
        /// Expects an attendance row with this ID for the caller's member; PilihanPelajaran1 and
        /// PilihanPelajaran2 are read from it.
        /// </summary>
        public async Task InsertFromKantongJson(UjianDTO ujian, int absenId, List<KantongJsonDto> kantongs, CurrentUser user)
        {
            var now = DateTime.UtcNow;
            var absensi = context.JadwalUjianAbsensis.FirstOrDefault(x => x.JadwalUjianAbsensiID == absenId && x.MemberID == user.MemberID);

            var pil = new List<int?> { absensi.PilihanPelajaran1, absensi.PilihanPelajaran2 };

            foreach (var item in ujian.UjianPelajaran)
            {
                // Subjects with Jenis 2 are scored only when their package is one of the two
                // chosen subjects; all other subjects are always scored.
                if ((item.Jenis != 2) || (pil.Contains(item.PaketPelajaranID)))
                {
                    var soalIds = item.DataSoal.Select(q => q.SoalID).ToList();

                    // Answer entries are matched to a subject by SoalID; Benar sums their Nilai
                    // and Salah is the question count minus Benar, e.g. 40 questions with Benar 30
                    // gives Salah 10.
                    int? benar = kantongs.Where(q => { return soalIds.Contains(q.SoalID); }).Sum(x => x.Nilai);
                    int? salah = soalIds.Count - benar;
                    double? skor = kantongs.Where(q => { return soalIds.Contains(q.SoalID); }).Sum(x => x.Skor);
                    var passing = item.NilaiPassing;
                    // Hasil is 100 only when Skor is strictly above Passing, e.g. 75 against 60;
                    // equal scores, or a null on either side, give 200.
                    var hasil = skor > passing ? 100 : 200;
                    // Kosong counts questions with no matching entry, e.g. 40 questions and 35
                    // entries gives 5.
                    var kosong = soalIds.Count - kantongs.Where(q => { return soalIds.Contains(q.SoalID); }).Count();
                    decimal? durasi = kantongs.Where(q => { return soalIds.Contains(q.SoalID); }).Sum(x => x.Durasi);

                    var jadwalNilai = new JadwalUjianNilai
                    {
                        JadwalUjianAbsensiID = absenId,
                        PaketPelajaranID = item.PaketPelajaranID,                        
                        Benar = benar,
                        Salah = salah,
                        Kosong = kosong,
                        Skor = skor,
                        Passing = passing,
                        Hasil = hasil,
                        CreatedBy = user.UserID,
                        CreatedDate = now,
                        MemberID = user.MemberID,
                        Durasi = durasi
                    };

                    context.JadwalUjianNilais.Add(jadwalNilai);
                }
            }

            // All new score rows are written in this single save.
            Save();
        }

        /// <summary>
        /// Throws ApiException when the ID is unknown; the removal is only staged until Save is
        /// called.
        /// </summary>
        public void Delete(long id)
        {
            var data = context.JadwalUjianNilais.Find(id);

            if (data == null)
            {
                throw new ApiException(String.Format("Data with id:{0} does not exists", id));
            }

            context.JadwalUjianNilais.Remove(data);
        }

        /// <summary>
        /// Writes every change staged on the shared context and returns the count of entries
        /// written.
        /// </summary>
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
