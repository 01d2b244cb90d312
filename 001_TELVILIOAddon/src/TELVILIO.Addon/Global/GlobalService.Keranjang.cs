/*
 * Serves a student's purchased packages and their contents from the GLOBAL database: the
 * online-class sessions of a TryoutKu, per-subject exam scores, the purchase list, and one
 * purchase with its payment proofs. GetPageKelasOnline and GetKeranjang each open one connection,
 * build a SQL filter from the request and the caller's IDs, then post-process rows in memory. The
 * first filters by the package's Jenis tier and pages with Skip and Take; the second relabels
 * unpaid purchases past their deadline as status 7. SetStatusPaketBeli turns a status ID into a
 * name, CSS class and enum code for GetKeranjang and GetPaketKu. GetCacheListPaketProgramAsync
 * keeps a per-member package list in the shared cache, and the small helpers format sort clauses,
 * ranks and pass states.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Enum;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        /// <summary>
        /// Returns one page of streaming sessions from the package bound to the caller's TryoutKu,
        /// matched on both TryoutKuID and SiswaID. The session query joins JadwalStreaming in the
        /// database named by dbName and orders by Seq. Tier filtering, counting and paging then run
        /// in memory over the whole package. When no TryoutKu matches, no session query runs and an
        /// empty page comes back with status 200.
        /// </summary>
        public async Task<ApiResponse<ApiResponseList<PaketProgramStreamingView>>> GetPageKelasOnline(KelasOnlineDto kelasOnline, ApiRequestList value, CurrentUser currentUser)
        {
            ApiResponse<ApiResponseList<PaketProgramStreamingView>> result = new ApiResponse<ApiResponseList<PaketProgramStreamingView>>();
            
            int filteredResultsCount = 0;
            int totalResultsCount = 0;
            List<PaketProgramStreamingView> paketProgramStreamingViews = new List<PaketProgramStreamingView>();
            string key = string.Empty;

            AbsensiManager absensiManager = new AbsensiManager();
            string query = string.Empty;

            using (IDbConnection conn = GetOpenConnection("GLOBAL"))
            {
                var tryoutKu = conn.GetList<TryoutKu>("where TryoutKuID=@TryoutKuID and SiswaID=@SiswaID", new { TryoutKuID = kelasOnline.TryoutKuID, SiswaID = currentUser.SiswaID }).FirstOrDefault();
                

                if (tryoutKu != null)
                {
                    query += "where PaketProgramID=@PaketProgramID";
                }

                // The keyword clause starts with 'and'. That reads correctly because the session
                // query only runs when tryoutKu was found, so the where clause always comes first.
                // The keyword itself goes in as the @keyword parameter, not into the SQL text.
                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    key = value.Keyword.EncodeForLike();
                    query += " and Judul like @keyword ";
                }

                var sql = "SELECT pps.*,js.Judul,js.TanggalMulai,js.TanggalSelesai,js.Link,js.NeedAbsensi FROM PaketProgramStreaming (nolock) pps";
                sql = sql + " inner join " + dbName + ".dbo.JadwalStreaming (nolock) js on pps.JadwalStreamingID=js.JadwalStreamingID ";
                sql = sql + " " + query + " ORDER BY row_number() OVER (ORDER BY [Seq] Asc) ";

                if (tryoutKu != null)
                    paketProgramStreamingViews = conn.Query<PaketProgramStreamingView>(sql, new { PaketProgramID = tryoutKu.PaketProgramID, keyword = key }).ToList();

                if (paketProgramStreamingViews.Any())
                {
                    // This block is only reached after the query ran, so tryoutKu is not null
                    // here. Jenis 1, 2 and 3 keep sessions flagged for that tier, plus sessions
                    // with none of IniGratis, IniReguler or IniPremium set; other Jenis values
                    // keep every row. For example, a session flagged only IniReguler is dropped
                    // for Jenis 1 and kept for Jenis 2.
                    switch (tryoutKu.Jenis)
                    {
                        case 1:
                            paketProgramStreamingViews = paketProgramStreamingViews.Where(x => x.IniGratis || (!x.IniGratis && !x.IniReguler && !x.IniPremium)).ToList();
                            break;
                        case 2:
                            paketProgramStreamingViews = paketProgramStreamingViews.Where(x => x.IniReguler || (!x.IniGratis && !x.IniReguler && !x.IniPremium)).ToList();
                            break;
                        case 3:
                            paketProgramStreamingViews = paketProgramStreamingViews.Where(x => x.IniPremium || (!x.IniGratis && !x.IniReguler && !x.IniPremium)).ToList();
                            break;
                    }

                    // The count is taken after the tier filter and before paging, so TotalRecords
                    // covers all matching sessions. The keyword was already applied in SQL, so the
                    // filtered count is the same number.
                    totalResultsCount = paketProgramStreamingViews.Count();
                    filteredResultsCount = totalResultsCount;
                    // With 25 matching sessions, Skip 10 and PageSize 10 keep sessions 11 to 20.
                    paketProgramStreamingViews = paketProgramStreamingViews.Skip(value.Skip).Take(value.PageSize).ToList();

                    foreach (var item in paketProgramStreamingViews)
                    {


                        item.DataMateri = conn.Query<PaketProgramStreamingMateri>("select * from PaketProgramStreamingMateri where PaketProgramStreamingID = @id", new { id = item.PaketProgramStreamingID }).ToList();


                        // A null NeedAbsensi counts as false and leaves IsPresent at its default.
                        // Otherwise, a Count above zero from AbsensiManager for this user, student
                        // and member on the session's JadwalStreamingID marks the session present.
                        if (item.NeedAbsensi.GetValueOrDefault()) {

                            item.IsPresent = absensiManager.Count(currentUser.UserID, currentUser.SiswaID, currentUser.MemberID, item.JadwalStreamingID) > 0;

                        }
                        
                       

                    }

                }


            }
            result.StatusCode = 200;
            result.Message = "Success";
            result.Data = new ApiResponseList<PaketProgramStreamingView>()
            {
                Records = paketProgramStreamingViews,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalResultsCount,
                TotalRecordsFiltered = filteredResultsCount
            };
            return result;
        }

        public List<HasilTryoutDTO> GetHasilPaketDetail(List<int> jadwalUjianIDs, CurrentUser currentUser, int? jadwalUjianAbsensiID)
        {
            var idsList = string.Join(",", jadwalUjianIDs
                .Select((_, index) => string.Format("@jadwalUjianID{0}", index)));

            using (SqlConnection connection = new SqlConnection(TELVILIOConnectionString))
            {
                // JumlahSoal counts all Soal rows of the subject's PaketPelajaran, and NilaiAkhir
                // repeats Skor under another name. The Siswa join ties each attempt to the
                // caller's UserID, alongside the MemberID check on the attendance row.
                var query = @"
                SELECT
                    p.Nama as NamaPelajaran, jun.Skor, jun.Benar, jun.Salah, so.JumlahSoal, ju.JadwalUjianID, jun.skor as NilaiAkhir
                FROM
                    JadwalUjian ju
                    JOIN JadwalUjianAbsensi (nolock)  jua ON jua.JadwalUjianID = ju.JadwalUjianID
                    JOIN JadwalUjianNilai (nolock)  jun ON jun.JadwalUjianAbsensiID = jua.JadwalUjianAbsensiID
                    JOIN PaketPelajaran (nolock)  pp ON pp.PaketPelajaranID = jun.PaketPelajaranID
                    JOIN Pelajaran (nolock)  p ON p.PelajaranID = pp.PelajaranID
	                JOIN Siswa (nolock)  s on s.SiswaID = jua.SiswaID
                    JOIN ( select PaketPelajaranID,count(1) AS JumlahSoal from Soal (nolock) group by PaketPelajaranID) so on pp.PaketPelajaranID=so.PaketPelajaranID
                WHERE
                    jua.MemberID = @MemberID
                    AND s.UserID = @UserID
                    AND ju.JadwalUjianID IN (" + idsList + ")";
                var parameters = new DynamicParameters();
                if (jadwalUjianAbsensiID.HasValue)
                {
                    query += " AND jua.JadwalUjianAbsensiID=@JadwalUjianAbsensiID";
                    parameters.Add("@JadwalUjianAbsensiID", jadwalUjianAbsensiID);
                }
                for (int i = 0; i < jadwalUjianIDs.Count; i++)
                {
                    parameters.Add(string.Format("jadwalUjianID{0}", i), jadwalUjianIDs[i]);
                }
                parameters.Add("@UserID", currentUser.UserID);
                parameters.Add("@MemberID", currentUser.MemberID);
                return connection.Query<HasilTryoutDTO>(query, parameters).AsList();
            }
        }

        /// <summary>
        /// Sorts by Nilai descending, with ties going to the lower JadwalUjianAbsensiID, then
        /// numbers the rows from 1, so equal scores still get distinct ranks. For example, Nilai 80
        /// with ID 7, Nilai 80 with ID 3 and Nilai 60 with ID 5 rank ID 3 first, ID 7 second and ID
        /// 5 third. Ranking is written onto the objects passed in.
        /// </summary>
        private List<RankingDTO> GenerateRanking(List<RankingDTO> values)
        {
            int index = 1;
            var result = values.OrderByDescending(x => x.Nilai).ThenBy(x => x.JadwalUjianAbsensiID).ToList();
            foreach (var pelajaran in result)
            {
                pelajaran.Ranking = index++;
            }

            return result;
        }

        /// <summary>
        /// Joins column and direction into an ORDER BY fragment such as 'Nama desc'. If either part
        /// is null or empty it returns null, so the caller applies its own default.
        /// </summary>
        private string GetOrder(string column, string order)
        {
            if (!string.IsNullOrEmpty(column) && !string.IsNullOrEmpty(order))
            {
                return column + " " + order;
            }

            return null;
        }

        public void SetJenisWaktu(int JenisWaktu, out string JenisWaktuName, out string JenisWaktuStyle)
        {
            JenisWaktuName = "";
            JenisWaktuStyle = "";
            if (JenisWaktu == 1)
            {
                JenisWaktuName = "Terjadwal";
                JenisWaktuStyle = "label-warning";
            }
            else if (JenisWaktu == 2)
            {
                JenisWaktuName = "Per Pelajaran";
                JenisWaktuStyle = "label-info";
            }
        }
        /// <summary>
        /// Returns all PaketProgram rows mapped to PaketProgramView, cached per member because each
        /// package's TanggalSelesai comes from memberID-scoped schedule lookups. That date is the
        /// latest end among the JadwalUjian of the package's details, so of two schedules the later
        /// one wins. Packages with no details, or with no schedule found, keep the mapped
        /// TanggalSelesai.
        /// </summary>
        private List<PaketProgramView> GetCacheListPaketProgramAsync(int memberID)
        {
            string key = string.Format("paketprogram#{0}", memberID);
            if (cache.Contains(key))
            {
                return (List<PaketProgramView>)cache[key];
            }
            else
            {
                using (IDbConnection conn = GetOpenConnection("GLOBAL"))
                {
                    var paket = Dapper.SimpleCRUD.GetList<PaketProgram>(conn);
                    var mapper = new MapperConfiguration(cfg =>
                    {
                        cfg.AddProfile<MappingProfileAddon>();
                    }).CreateMapper();
                    var dataResults = mapper.Map<List<PaketProgramView>>(paket.ToList());
                    foreach (var row in dataResults)
                    {
                        var details = Dapper.SimpleCRUD.GetList<PaketProgramDetail>(conn, "where PaketProgramID=@PaketProgramID", new { PaketProgramID = row.PaketProgramID }).ToList();
                        if (details.Any())
                        {
                            List<DateTime?> dates = new List<DateTime?>();
                            foreach (var detail in details)
                            {
                                var jadwalUjian = this.jadwalUjianManager.GetById(detail.JadwalUjianID, memberID);
                                if (jadwalUjian != null)
                                {
                                    dates.Add(jadwalUjian.TanggalSelesai);
                                }
                            }
                            if (dates.Count > 0)
                            {
                                row.TanggalSelesai = dates.OrderByDescending(x => x.Value).FirstOrDefault();
                            }
                        }
                    }
                    // The sliding minute keeps the entry alive while it is read at least once a
                    // minute. After a minute with no read it drops, and the next call rebuilds it
                    // from the database.
                    CacheItemPolicy cip = new CacheItemPolicy()
                    {
                        SlidingExpiration = TimeSpan.FromMinutes(1)
                    };
                    cache.Add(key, dataResults, cip);
                    return dataResults;
                }
            }
        }

        /// <summary>
        /// Only tipe 2 and 3 are graded, and they fail at the first row whose Skor is below its
        /// Passing, such as Skor 55 against Passing 60. Other tipe values, and an empty list, give
        /// 'Lulus'.
        /// </summary>
        private string GetHasilStatus(int tipe, List<JadwalUjianNilaiDTO> jadwalUjianNilais)
        {
            var notPassed = "Tidak Lulus";
            var passed = "Lulus";
            var result = passed;
            if (tipe == 2 || tipe == 3)
            {
                foreach (JadwalUjianNilaiDTO row in jadwalUjianNilais)
                {
                    if (row.Skor < row.Passing)
                    {
                        result = notPassed;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// IDs 1, 2, 3, 4 and 7 have their own name and CSS class, and StatusCode is the
        /// GlobalDataStatusEnum name of the ID. Any other ID, 5 and 6 included, maps to 'None',
        /// label-danger and the None enum name. For example, ID 3 gives 'Sedang Berjalan' with
        /// label-info.
        /// </summary>
        public void SetStatusPaketBeli(int StatusID, out string StatusName, out string StatusStyle, out string StatusCode)
        {
            if (StatusID == 1)
            {
                StatusName = "Belum Bayar";
                StatusStyle = "label-danger";
                StatusCode = ((GlobalDataStatusEnum)StatusID).ToString();
            }
            else if (StatusID == 2)
            {
                StatusName = "Sedang Diperiksa";
                StatusStyle = "label-warning";
                StatusCode = ((GlobalDataStatusEnum)StatusID).ToString();
            }
            else if (StatusID == 3)
            {
                StatusName = "Sedang Berjalan";
                StatusStyle = "label-info";
                StatusCode = ((GlobalDataStatusEnum)StatusID).ToString();
            }
            else if (StatusID == 4)
            {
                StatusName = "Dibatalkan";
                StatusStyle = "label-danger";
                StatusCode = ((GlobalDataStatusEnum)StatusID).ToString();
            }
            else if (StatusID == 7)
            {
                StatusName = "Kedaluwarsa";
                StatusStyle = "label-danger";
                StatusCode = ((GlobalDataStatusEnum)StatusID).ToString();
            }
            else
            {
                StatusName = "None";
                StatusStyle = "label-danger";
                StatusCode = GlobalDataStatusEnum.None.ToString();
            }
        }

        /// <summary>
        /// Lists the caller's purchases, newest first, with the package name and type and the
        /// matching TryoutKu if any, paged in SQL with OFFSET and FETCH. Each row then gets status
        /// labels and per-type content counts. TotalRecords stays 0, and TotalRecordsFiltered is
        /// the size of the returned page.
        /// </summary>
        public async Task<ApiResponse<ApiResponseList<TryoutKuDTO>>> GetKeranjang(ApiRequestList value, CurrentUser currentUser)
        {
            ApiResponse<ApiResponseList<TryoutKuDTO>> result = new ApiResponse<ApiResponseList<TryoutKuDTO>>();
            int filteredResultsCount = 0;
            int totalResultsCount = 0;
            List<TryoutKuDTO> siswapaketbelis = new List<TryoutKuDTO>();
            string key = string.Empty;

            using (IDbConnection conn = GetOpenConnection("GLOBAL"))
            {
                var filter = "where ppb.siswaID=@SiswaID and ppb.memberID=@MemberID";

                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    key = value.Keyword.EncodeForLike();
                    filter += " and Nama like @term ";
                }

                // A filter of only 7 also returns status 1 rows whose ExpiredTransaction has
                // passed, and a filter of only 1 leaves those rows out, so an unpaid purchase past
                // its deadline counts as expired. Any other set becomes a plain IN, which Dapper
                // expands from the StatusIds list.
                if (value.StatusIds != null && value.StatusIds.Count > 0)
                {
                    if (value.StatusIds.Contains(7) && value.StatusIds.Count == 1)
                    {
                        filter += string.Format(" and ( ppb.StatusId in @statusIds or ( ppb.ExpiredTransaction < GETUTCDATE() and ppb.StatusId={0} ))", 1);
                    }
                    else if (value.StatusIds.Contains(1) && value.StatusIds.Count == 1)
                    {
                        filter += " and ( ppb.StatusId in @statusIds and ppb.ExpiredTransaction > GETUTCDATE() )";

                    }
                    else
                    {
                        filter += " and ppb.StatusId in @statusIds ";
                    }
                }

                var parameters = new
                {
                    Skip = value.Skip,
                    PageSize = value.PageSize,
                    Term = key,
                    StatusIds = value.StatusIds,
                    SiswaID = currentUser.SiswaID,
                    MemberID = currentUser.MemberID
                };

                var sql = @"select ppb.*, pp.Nama, pp.Tipe,ppb.ExpiredTransaction as Expired, pp.urlImage, tk.TryoutKuID from [PaketProgramBeli] ppb join [PaketProgram] pp on ppb.PaketProgramID = pp.PaketProgramID left join TryoutKu as tk on ppb.PaketProgramID=tk.PaketProgramID and ppb.SiswaID=tk.SiswaID " + filter + " ";
                sql += " ORDER BY row_number() OVER (ORDER BY ppb.CreatedDate DESC)  OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY ";

                siswapaketbelis = conn.Query<TryoutKuDTO>(sql, parameters).ToList();

                var paketIDs = siswapaketbelis.Select(s => s.PaketProgramID).ToList();
                // Counts for all packages on the page come from one call and are matched to each
                // row below by PaketProgramID.
                var details = GetDetailPaketCount(paketIDs.ToList());

                foreach (var item in siswapaketbelis)
                {
                    // Mirrors the SQL filter: a status 1 row past Expired, compared in UTC like
                    // GETUTCDATE, is relabelled 7 before SetStatusPaketBeli runs.
                    if (item.Expired != null && item.StatusID == 1 && item.Expired < DateTime.UtcNow) item.StatusID = 7;
                    SetStatusPaketBeli(item.StatusID, out var statusName, out var statusStyle, out var statusCode);
                    item.StatusName = statusName;
                    item.StatusStyle = statusStyle;
                    item.StatusCode = statusCode;

                    var detail = details.FirstOrDefault(q => q.PaketProgramID == item.PaketProgramID);
                    if (detail != null)
                    {
                        // A non-empty result is read as the tryout, video and meeting counts at
                        // indexes 0, 1 and 2.
                        var detailCount = GetPaketDetailCountByJenis(detail, item.Jenis);
                        if (detailCount.Length > 0)
                        {
                            item.TotalTryout = detailCount[0];
                            item.TotalVideo = detailCount[1];
                            item.TotalPertemuan = detailCount[2];
                        }
                    }
                }

                filteredResultsCount = siswapaketbelis.Count();

            }
            result.StatusCode = 200;
            result.Message = "Success";
            result.Data = new ApiResponseList<TryoutKuDTO>()
            {
                Records = siswapaketbelis,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalResultsCount,
                TotalRecordsFiltered = filteredResultsCount
            };
            return result;
        }

        
        /// <summary>
        /// Returns the purchase behind one of the caller's TryoutKu together with its payment
        /// proofs, taking the first row in newest-CreatedDate order. When no purchase matches, the
        /// proof query is skipped and Data is null under status 200.
        /// </summary>
        public async Task<ApiResponse<TryoutKuPembelianDTO>> GetPaketDetailByTryoutId(int TryoutKuID, CurrentUser currentUser)
        {
            ApiResponse<TryoutKuPembelianDTO> result = new ApiResponse<TryoutKuPembelianDTO>();
            TryoutKuPembelianDTO data = new TryoutKuPembelianDTO();

            using (IDbConnection conn = GetOpenConnection("GLOBAL"))
            {
                var sql = @"
                        SELECT ppb.*, pp.Nama, pp.Keterangan, pp.Tipe, ppb.ExpiredTransaction AS Expired, pp.urlImage, tk.TryoutKuID
                        FROM [PaketProgramBeli] ppb
                        JOIN [PaketProgram] pp ON ppb.PaketProgramID = pp.PaketProgramID
                        LEFT JOIN TryoutKu AS tk ON ppb.PaketProgramID = tk.PaketProgramID AND ppb.SiswaID = tk.SiswaID
                        WHERE tk.TryoutKuID = @TryoutKuID 
                          AND ppb.SiswaID = @SiswaID
                          AND ppb.MemberID = @MemberID
                        ORDER BY row_number() OVER (ORDER BY ppb.CreatedDate DESC)  ";
                var parameters = new
                {
                    TryoutKuID = TryoutKuID,
                    SiswaID = currentUser.SiswaID,
                    memberID = currentUser.MemberID
                };
                data = conn.Query<TryoutKuPembelianDTO>(sql, parameters).FirstOrDefault();
                var buktis = data == null ? null : conn.Query<PaketProgramBeliBuktiDTO>("select * from PaketProgramBeliBukti where PaketProgramBeliID=@id", new { id = data.PaketProgramBeliID }).ToList();

                if (buktis != null)
                {
                    var buktiImages = new List<string>();
                    // Each proof row adds up to three image URLs in column order, skipping empty
                    // ones. Two rows with two filled columns each give four URLs.
                    foreach (var bukti in buktis)
                    {
                        if (!string.IsNullOrEmpty(bukti.UrlImage1)) buktiImages.Add(bukti.UrlImage1);

                        if (!string.IsNullOrEmpty(bukti.UrlImage2)) buktiImages.Add(bukti.UrlImage2);

                        if (!string.IsNullOrEmpty(bukti.UrlImage3)) buktiImages.Add(bukti.UrlImage3);
                    }
                    data.UrlImages = buktiImages;
                    // AtasNama comes from the last proof row, in query order, that has a non-empty
                    // value, or is null when no row has one.
                    data.AtasNama = buktis.LastOrDefault(x => !string.IsNullOrEmpty(x.AtasNama))?.AtasNama;
                    
                }
            }

            result.StatusCode = 200;
            result.Message = "Success";
            result.Data = data;

            return result;
        }
    }
}
