/*
 * Reads and updates per-student attempt rows of scheduled exams, always scoped to one member ID,
 * and joins them with student, schedule and package data. Most reads compose LINQ queries over one
 * shared Entity Framework context, starting from All or AllJoin. Some hot lookups instead run raw
 * SQL through Dapper on a new connection built from that context's connection string. Rankings are
 * computed by summing joined score rows and numbering them in memory. Updates load a tracked row
 * with Find, change it, and commit through Save or SaveAsync.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public partial class JadwalUjianAbsensiManager
    {
        /// <summary>
        /// A single context serves the manager's whole lifetime. Rows loaded with Find stay tracked
        /// here, so their changes reach the database only through Save or SaveAsync.
        /// </summary>
        private readonly TELVILIOEntities context;
        public JadwalUjianAbsensiManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Only composes a query; nothing runs until it is enumerated. The DefaultIfEmpty turns the
        /// Siswa lookup into a left join, so rows with no matching student still appear, with
        /// SiswaNama, SiswaEmail, FotoSiswa and Username left null. A null schedule Jenis is
        /// projected as 0.
        /// </summary>
        public IQueryable<JadwalUjianAbsensiDTO> All(int memberID)
        {
            return from c in context.JadwalUjianAbsensis
                   from s in context.Siswas.Where(w => w.SiswaID == c.SiswaID).DefaultIfEmpty()
                   where c.MemberID == memberID
                   select new JadwalUjianAbsensiDTO
                   {
                       JadwalUjianAbsensiID = c.JadwalUjianAbsensiID,
                       JadwalUjianID = c.JadwalUjianID,
                       PaketID = c.JadwalUjian.PaketID,
                       StatusID = c.StatusID,
                       Durasi = c.JadwalUjian.Durasi,
                       LamaPengerjaan = c.LamaPengerjaan,
                       StartUjian = c.StartUjian,
                       EndUjian = c.EndUjian,
                       SiswaID = c.SiswaID,
                       SiswaNama = s.Nama,
                       SiswaEmail = s.Email,
                       PaketNama = c.JadwalUjian.Paket.Nama,
                       KelasSesiNama = c.JadwalUjian.KelasSesi.Nama,
                       Skor = c.Skor,
                       RankingPaket = c.RankingPaket,
                       RankingJadwal = c.RankingJadwal,
                       PengajarID = c.JadwalUjian.PengajarID,
                       CabangID = c.JadwalUjian.CabangID,
                       PelajaranKe = c.PelajaranKe,
                       JenisWaktu = c.JadwalUjian.JenisWaktu,
                       PelajaranKeStart = c.PelajaranKeStart,
                       TotalSiswa = c.JadwalUjian.TotalSiswa,
                       Retry = c.Retry,
                       Username = s.User.Username,
                       Jenis = c.JadwalUjian.Jenis ?? 0,
                       FotoSiswa = s.UrlFoto,
                       Sequence = c.Sequence,
                       LayoutUjian = c.JadwalUjian.LayoutUjian,
                       Tipe = c.Tipe,
                       IsFraud = c.IsFraud,
                       TotalFraud = c.TotalFraud,
                       PilihanPelajaran1 = c.PilihanPelajaran1,
                       PilihanPelajaran2 = c.PilihanPelajaran2,
                       UjianSesi = c.JadwalUjian.Sesi,
                       MemberID = c.MemberID,
                       CreatedBy = c.CreatedBy,
                       CreatedDate = c.CreatedDate,
                       UpdatedBy = c.UpdatedBy,
                       UpdatedDate = c.UpdatedDate
                   };
        }

        /// <summary>
        /// The inner join drops every row whose SiswaID is null or points to no Siswa, while the
        /// projected DTO stays unchanged. The cast to int? matches the nullable SiswaID of the DTO
        /// so the key types agree.
        /// </summary>
        public IQueryable<JadwalUjianAbsensiDTO> AllJoin(int memberID)
        {
            return from c in All(memberID)
                   join s in context.Siswas on c.SiswaID equals (int?)s.SiswaID
                   select c;
        }

        public JadwalUjianAbsensiDTO GetById(long id, int memberID)
        {
            // Returns null when the ID is unknown, belongs to another member, or has no matching
            // student, because it goes through AllJoin.
            return AllJoin(memberID).Where(c => c.JadwalUjianAbsensiID == id).FirstOrDefault();
        }

        public JadwalUjianAbsensiDTO Get(long jadwalUjianId, int? userId, int memberID)
        {
            // Keeps only the newest attempt, the highest Sequence, of this creator on this
            // schedule. The inner joins exclude rows lacking a schedule or student. The nolock
            // hints make SQL Server read without shared locks, so uncommitted data can be
            // returned.
            var sql = "SELECT TOP 1 jua.*, "
                + " ju.[CabangID] AS [CabangID],  "
                + " ju.[PaketID] AS [PaketID], "
                + " s.[Nama] AS [SiswaNama],  "
                + " s.[UrlFoto] AS [FotoSiswa], "
                + " CASE WHEN (ju.[Jenis] IS NULL) THEN 0 ELSE ju.[Jenis] END AS [C1] "
                + " FROM  [dbo].[JadwalUjianAbsensi] (nolock) AS jua "
                + " INNER JOIN [dbo].[JadwalUjian] (nolock) AS ju ON jua.[JadwalUjianID] = ju.[JadwalUjianID] "
                + " INNER JOIN [dbo].[Siswa] (nolock) AS s ON jua.[SiswaID] = s.[SiswaID] "
                + " WHERE jua.[MemberID] = @memberID AND "
                + "  jua.[JadwalUjianID]  = @jadwalUjianId AND jua.[CreatedBy] = @userId "
                + " order by [Sequence] desc ";

            // A separate connection means the query bypasses the context's change tracking. Dapper
            // opens the closed connection for the call, and the using block disposes it.
            using (SqlConnection cn = new SqlConnection(this.context.Database.Connection.ConnectionString))
            {
                var parameters = new
                {
                    memberID = memberID,
                    jadwalUjianId = jadwalUjianId,
                    userId = userId
                };
                // Dapper maps result columns onto DTO properties by name. A null userId is sent as
                // NULL, and under standard SQL comparison CreatedBy = NULL matches nothing, so
                // null is returned.
                var data = cn.Query<JadwalUjianAbsensiDTO>(sql, parameters).FirstOrDefault();

                return data;
            }
        }

        public JadwalUjianAbsensiDTO GetBySiswa(long jadwalUjianID, int siswaID, int memberID)
        {
            // Picks the latest attempt of the student on the schedule by highest Sequence. The
            // MemberID test repeats the filter All already applies.
            return All(memberID).Where(c => c.JadwalUjianID == jadwalUjianID && c.SiswaID == siswaID && c.MemberID == memberID).OrderByDescending(c => c.Sequence).FirstOrDefault();
        }
        public JadwalUjianAbsensiDTO GetBySequence(int sequence, long jadwalUjianId, int? userId, int memberID)
        {
            // Sequence is matched exactly, so the descending order only matters when several rows
            // share that sequence.
            return All(memberID).Where(c => c.JadwalUjianID == jadwalUjianId && c.CreatedBy == userId && c.MemberID == memberID && c.Sequence == sequence)
                .OrderByDescending(c => c.Sequence)
                .FirstOrDefault();
        }

        //Get Status Soal Absensi
        public int? GetStatusID(long jadwalUjianID, int siswaID, int memberID)
        {
            // With no matching row, Query<int> with FirstOrDefault yields 0, so callers receive 0
            // rather than null.
            var sql = "select top 1 StatusID from JadwalUjianAbsensi (nolock) where MemberID = @memberID and SiswaID=@siswaID and JadwalUjianID=@jadwalUjianID order by [Sequence] desc";

            using (SqlConnection cn = new SqlConnection(this.context.Database.Connection.ConnectionString))
            {
                var parameters = new
                {
                    @memberID = memberID,
                    @siswaID = siswaID,
                    @jadwalUjianID = jadwalUjianID,
                };
                var data = cn.Query<int>(sql, parameters).FirstOrDefault();

                return data;
            }
        }

        public List<JadwalUjianAbsensiDTO> GetByJadwalUjianID(long jadwalUjianID, int memberID)
        {
            // Materializes every attempt row of the schedule for this member.
            return All(memberID).Where(c => c.JadwalUjianID == jadwalUjianID).ToList();
        }

        public int GetCountByPaketId(int? paketId, int memberID)
        {
            // Uses two round trips. Schedule IDs of the package are loaded first, then Contains is
            // translated into an IN list inside the count query.
            var jadwalIds = context.JadwalUjians.Where(x => x.PaketID == paketId && x.MemberID == memberID)
                .Select(x => x.JadwalUjianID)
                .ToList();

            return context.JadwalUjianAbsensis.Where(x => jadwalIds.Contains(x.JadwalUjianID) && x.MemberID == memberID).Count();
        }

        public double GetCountSelesaiByPaketId(int? paketId, int memberID)
        {
            // Returns the package's stored NilaiRataRata, or 0 when that value is null.
            return context.Pakets.FirstOrDefault(q => q.PaketID == paketId).NilaiRataRata.GetValueOrDefault();
        }

        public List<JadwalUjianAbsensiDTO> GetByPaketId(long paketId, int memberID, string siswaNama = "")
        {
            var jadwalIds = context.JadwalUjians.Where(x => x.PaketID == paketId && x.MemberID == memberID)
                .Select(x => x.JadwalUjianID)
                .ToList();

            // Contains on SiswaNama becomes a substring LIKE match. The branch in
            // GetByPaketByCabang compares names exactly instead.
            if (!String.IsNullOrEmpty(siswaNama))
            {
                return All(memberID).Where(x => jadwalIds.Contains(x.JadwalUjianID) && x.SiswaNama.Contains(siswaNama)).ToList();
            }
            return All(memberID).Where(x => jadwalIds.Contains(x.JadwalUjianID)).ToList();
        }

        public List<JadwalUjianAbsensiDTO> GetByPaketByCabang(long paketId, int memberID, int cabangID, string siswaNama)
        {
            var jadwalIds = context.JadwalUjians.Where(x => x.PaketID == paketId && x.MemberID == memberID && x.CabangID == cabangID)
                .Select(x => x.JadwalUjianID)
                .ToList();

            if (!String.IsNullOrEmpty(siswaNama))
            {
                return All(memberID).Where(x => jadwalIds.Contains(x.JadwalUjianID) && x.SiswaNama == siswaNama).ToList();
            }
            return All(memberID).Where(x => jadwalIds.Contains(x.JadwalUjianID)).ToList();
        }

        public List<JadwalUjianNilaiRankingDTO> GetListRankByPaketId(int? paketId, int memberID)
        {
            var jadwalIds = context.JadwalUjians.Where(x => x.PaketID == paketId && x.MemberID == memberID)
                .Select(x => x.JadwalUjianID)
                .ToList();

            // Only attempts with StatusID 3 that have at least one score row take part, because
            // the join is inner. Scores are summed per attempt and sorted descending, with ties
            // going to the lower attempt ID. ToList moves the data into memory before the indexed
            // Select assigns rank i + 1, since that overload cannot run in SQL. Example: id 7 with
            // 80, id 3 with 80, id 5 with 60 gives ranks 1 for id 3, 2 for id 7 and 3 for id 5.
            var result = context.JadwalUjianAbsensis.Join(context.JadwalUjianNilais,
                absen => absen.JadwalUjianAbsensiID,
                nilai => nilai.JadwalUjianAbsensiID,
                (absen, nilai) => new { absen, nilai })
                .Where(x => jadwalIds.Contains(x.absen.JadwalUjianID) && x.absen.StatusID == 3 && x.absen.MemberID == memberID)
                .GroupBy(g => g.nilai.JadwalUjianAbsensiID, g => g.nilai)
               .Select(x => new
               {
                   JadwalUjianAbsensiID = x.Key,
                   Skor = x.Sum(p => p.Skor),
               })
               .OrderByDescending(x => x.Skor).ThenBy(x => x.JadwalUjianAbsensiID).ToList()
               .Select((p, i) =>
                    new JadwalUjianNilaiRankingDTO()
                    {
                        Ranking = i + 1,
                        JadwalUjianAbsensiID = p.JadwalUjianAbsensiID,
                        Skor = p.Skor
                    }).ToList();

            return result;
        }

        public int GetRankByPaketId(int? paketId, int jadwalUjianAbsensiId, int memberID)
        {
            var jadwalIds = context.JadwalUjians.Where(x => x.PaketID == paketId && x.MemberID == memberID)
                .Select(x => x.JadwalUjianID)
                .ToList();

            // Builds the same full ranking as GetListRankByPaketId and then looks up one attempt.
            // Ranks therefore match between the two methods.
            var result = context.JadwalUjianAbsensis.Join(context.JadwalUjianNilais,
                absen => absen.JadwalUjianAbsensiID,
                nilai => nilai.JadwalUjianAbsensiID,
                (absen, nilai) => new { absen, nilai })
                .Where(x => jadwalIds.Contains(x.absen.JadwalUjianID) && x.absen.StatusID == 3 && x.absen.MemberID == memberID)
                .GroupBy(g => g.nilai.JadwalUjianAbsensiID, g => g.nilai)
               .Select(x => new
               {
                   JadwalUjianAbsensiID = x.Key,
                   Skor = x.Sum(p => p.Skor),
               })
               .OrderByDescending(x => x.Skor).ThenBy(x => x.JadwalUjianAbsensiID).ToList()
               .Select((p, i) =>
                    new
                    {
                        rank = i + 1,
                        JadwalUjianAbsensiID = p.JadwalUjianAbsensiID,
                        Skor = p.Skor
                    }).ToList()
                    .Where(x => x.JadwalUjianAbsensiID == jadwalUjianAbsensiId)
                    .FirstOrDefault();

            // An attempt with no score rows, a status other than 3, or a different package gets 0.
            return result != null ? result.rank : 0;
        }

        public List<JadwalUjianAbsensiDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<JadwalUjianAbsensiDTO, bool>> where, string order, int skip, int pageSize, string keyword,
           int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            // The caller's predicate is applied on top of AllJoin, so it sees only rows that have
            // a student. Both totals receive the same filtered count.
            var result = where != null ? AllJoin(memberID).Where(where) : AllJoin(memberID);

            totalRecordsFiltered = result.Count();
            totalRecords = totalRecordsFiltered;

            if (!String.IsNullOrWhiteSpace(order))
            {
                // The order text is parsed by System.Linq.Dynamic against DTO property names, for
                // example "SiswaNama desc". An unknown property makes the parse fail.
                result = result.OrderBy(order);
            }
            else
            {
                // Falling back to CreatedDate keeps the query ordered, which Entity Framework
                // requires before Skip can be translated.
                result = result.OrderByDescending(c => c.CreatedDate);
            }

            var data = result.Skip(skip).Take(pageSize).ToList();

            return data;
        }

        public bool Retry(int jadwalUjianAbsensiID, int updatedBy)
        {
            bool result = false;

            // Find returns an already tracked entity if there is one, otherwise it queries by key.
            // No member filter is applied here.
            var absen = context.JadwalUjianAbsensis.Find(jadwalUjianAbsensiID);

            if (absen != null)
            {
                absen.StatusID = 5; //reset status ujian mulai ulang
                absen.UpdatedBy = updatedBy;
                absen.UpdatedDate = DateTime.UtcNow;
                // The change is committed at once, and true is returned only when the row existed.
                Save();

                result = true;
            }

            return result;
        }

        public bool AnyJadwalUjian(int jadwalUjianID, int? createdBy, int memberId)
        {
            // True as soon as the creator has any StatusID 3 row for the schedule within the
            // member. The check runs as a COUNT query.
            return context.JadwalUjianAbsensis.Where(q => q.JadwalUjianID == jadwalUjianID
            && q.CreatedBy == createdBy
            && q.MemberID == memberId
            && (q.StatusID == 3
            )).Count() > 0;
        }


        public int GetLastIdBySiswa(long jadwalUjianID, int siswaID, int memberID)
        {
            // Same lookup as GetStatusID but returns the newest attempt's ID. A missing row gives
            // 0.
            var sql = "select top 1 JadwalUjianAbsensiID from JadwalUjianAbsensi (nolock) where MemberID = @memberID and SiswaID=@siswaID and JadwalUjianID=@jadwalUjianID order by [Sequence] desc";

            using (SqlConnection cn = new SqlConnection(this.context.Database.Connection.ConnectionString))
            {
                var parameters = new
                {
                    @memberID = memberID,
                    @siswaID = siswaID,
                    @jadwalUjianID = jadwalUjianID,
                };
                var data = cn.Query<int>(sql, parameters).FirstOrDefault();

                return data;
            }
        }
        public async Task Fraud(int id, CurrentUser currentUser)
        {
            var row = context.JadwalUjianAbsensis.Find(id);

            if (row != null)
            {
                row.IsFraud = true;
                // A null counter counts as 0, so successive calls go null to 1, then 1 to 2, and
                // the flag is set each time.
                row.TotalFraud = row.TotalFraud.GetValueOrDefault() + 1;
                row.UpdatedBy = currentUser.UserID;
                row.UpdatedDate = DateTime.UtcNow;
                await SaveAsync();
            }
        }

        public async Task ResetFraud(int id, CurrentUser currentUser)
        {
            var row = context.JadwalUjianAbsensis.Find(id);

            if (row != null)
            {
                // Only the flag is cleared; TotalFraud keeps its accumulated count.
                row.IsFraud = false;
                row.UpdatedBy = currentUser.UserID;
                row.UpdatedDate = DateTime.UtcNow;
                await SaveAsync();
            }
        }

        public async Task<ApiResponseList<SuspectKecuranganDTO>> GetSuspectKecuranganPagedAsync(ApiRequestList request, int memberID)
        {
            RawManager manager = new RawManager();

            // The RawManager result is returned unchanged. The method awaits nothing, so it
            // completes synchronously.
            return manager.GetKandidatKecurangan(request, memberID);
        }

        public async Task<ApiResponse<string>> BulkUpdateSuspectKecuranganAsync(SuspectKecuranganBulkUpdateDTO request, CurrentUser currentUser)
        {
            RawManager manager = new RawManager();

            // Only the schedule ID from the request is passed on. Whatever OpenFraud returns is
            // interpolated into the message, and the status is 200 in every case.
            var result = manager.OpenFraud(request.JadwalUjianID, currentUser);

            return new ApiResponse<string>
            {
                StatusCode = 200,
                Data = $"Successfully updated {result} records.",
                Message = "Bulk update completed"
            };
        }

        public async Task<List<JadwalUjianSesiDTO>> GetJadwalUjianTkaGroupBySesi(int siswaId, int memberId)
        {
            // Rows of the student whose schedule Jenis is 15 are grouped by schedule session,
            // taking the earliest start and the latest end. Example: session 1 rows 08:00–10:00
            // and 09:00–11:00 give 08:00–11:00. Groups with a null or non-positive session are
            // dropped after grouping.
            var result = All(memberId)
                    .Where(q => q.SiswaID == siswaId
                        && q.Jenis == 15)
                    .GroupBy(g => g.UjianSesi)
                    .Select(s => new JadwalUjianSesiDTO
                    {
                        Sesi = s.Key,
                        StartUjian = s.Min(q => q.StartUjian),
                        EndUjian = s.Max(q => q.EndUjian)
                    })
                    .Where(q => q.Sesi != null && q.Sesi > 0)
                    .ToList();

            return result;
        }

        public int GetJadwalUjianId(int absensiId, int memberID)
        {
            // Returns 0 when the attempt is unknown or belongs to another member.
            return context.JadwalUjianAbsensis.Where(x => x.JadwalUjianAbsensiID == absensiId && x.MemberID == memberID)
                .Select(x => x.JadwalUjianID)
                .FirstOrDefault();
        }


        // System
        public int Save()
        {
            // Writes every pending change tracked by the shared context, not only those made by
            // the caller, and returns the number of affected rows.
            return context.SaveChanges();
        }

        public async Task<int> SaveAsync()
        {
            // Same as Save, but the database write is awaited asynchronously.
            return await context.SaveChangesAsync();
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
