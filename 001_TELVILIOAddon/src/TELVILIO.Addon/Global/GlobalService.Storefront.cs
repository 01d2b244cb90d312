// GlobalService (storefront part): the members GlobalController, GlobalPaymentController and GlobalMidtransController
// call that the other parts lack, on the Global add-on database (GlobalConnection); the per-tenant services
// (PelravikService, PritenoService, DemoService) do the same work on their own databases.
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Enum;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        //paket program yang dijual (VPaketProgramAktif); siswa tidak melihat paket yang sudah dimilikinya, pengunjung tanpa token menyaring lewat Filters (mis. MemberID)
        public async Task<ApiResponseList<PaketProgramView>> GetPaketProgramListForSiswaAsync(ApiRequestList value, CurrentUser currentUser)
        {
            // Each call opens its own Global connection, which is disposed when the using block
            // ends.
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                // Starting with "where 1=1" lets every later condition be appended as " and ...",
                // whichever branches run.
                var conditions = "where 1=1";
                var parameters = new DynamicParameters();
                // Without a currentUser no MemberID condition is added, so any narrowing for
                // visitors comes from SetFilter below.
                if (currentUser != null)
                {
                    conditions += " and MemberID=@MemberID";
                    parameters.Add("MemberID", currentUser.MemberID);
                }

                // The owned-package exclusion and the Tipe filter apply only when the user has a
                // SiswaID; other users see every Tipe.
                if (currentUser?.SiswaID != null)
                {
                    conditions += " and PaketProgramID not in (select PaketProgramID from VPaketKu where SiswaID=@SiswaID)";
                    parameters.Add("SiswaID", currentUser.SiswaID);

                    // A null tipe is treated as 1. Tipe 1 sees packages of Tipe 1 and 3, and any
                    // other tipe sees only its own, so tipe 2 sees only Tipe 2.
                    var tipe = siswaManager.GetTipeSiswa(currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID) ?? 1;
                    if (tipe == 1)
                    {
                        conditions += " and (Tipe = 1 or Tipe = 3)";
                    }
                    else
                    {
                        conditions += " and Tipe = @Tipe";
                        parameters.Add("Tipe", tipe);
                    }
                }

                // SetFilter takes conditions and parameters by ref, so it can append to both after
                // the conditions built above.
                FilterExtension.SetFilter(value, ref conditions, ref parameters);

                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    conditions += " and (Nama like @keyword or Kode like @keyword)";
                    parameters.Add("keyword", value.Keyword.EncodeForLike());
                }

                // The count uses the same conditions without paging, so TotalRecords covers all
                // matching rows; TotalRecordsFiltered is given the same number.
                var totalRecords = connectionGlobal.QueryFirst<int>("select count(1) from VPaketProgramAktif " + conditions, parameters);

                // Skip and PageSize are added only after the count query, which does not use them.
                parameters.Add("Skip", value.Skip);
                parameters.Add("PageSize", value.PageSize);
                // OFFSET/FETCH needs an ORDER BY, and newest PaketProgramID first gives a fixed
                // page order. For example, Skip 20 with PageSize 10 returns rows 21 to 30.
                var sql = "select * from VPaketProgramAktif " + conditions + " ORDER BY PaketProgramID DESC OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY";
                var records = (await connectionGlobal.QueryAsync<PaketProgramView>(sql, parameters)).ToList();

                if (value.IncSummaryPaket)
                {
                    // Summaries are fetched in one call, and only for the IDs on this page. A
                    // package with no matching summary gets FirstOrDefault's default.
                    var summaries = GetDetailPaketCount(records.Select(x => x.PaketProgramID).ToList());
                    records.ForEach(x => x.PaketSummary = summaries.FirstOrDefault(s => s.PaketProgramID == x.PaketProgramID));
                }

                return new ApiResponseList<PaketProgramView>
                {
                    Records = records,
                    PageIndex = value?.PageIndex ?? 0,
                    PageSize = value?.PageSize ?? 0,
                    TotalRecords = totalRecords,
                    TotalRecordsFiltered = totalRecords
                };
            }
        }

        /// <summary>
        /// Delegates to GetPaketProgramBeli with the same arguments and returns its result.
        /// </summary>
        public async Task<PaketProgramBeliDTO> GetPaketProgramBeliAsync(int id, CurrentUser currentUser)
        {
            return await GetPaketProgramBeli(id, currentUser);
        }

        //simpan order, token dan masa berlaku transaksi dari payment gateway (midtrans snap, bni va)
        public async Task UpdateTokenPaketProgram(PaketProgramBeliDTO value, CurrentUser currentUser)
        {
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                // Every call overwrites all four transaction columns with value's fields, nulls
                // included. The row is matched by PaketProgramBeliID alone.
                string sql = "Update PaketProgramBeli Set OrderTransaction=@OrderTransaction,TokenTransaction=@TokenTransaction,StatusTransaction=@StatusTransaction,ExpiredTransaction=@ExpiredTransaction,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where PaketProgramBeliID=@PaketProgramBeliID";
                await connectionGlobal.ExecuteAsync(sql, new
                {
                    value.OrderTransaction,
                    value.TokenTransaction,
                    value.StatusTransaction,
                    value.ExpiredTransaction,
                    UpdatedBy = currentUser.UserID,
                    UpdatedDate = DateTimeExtension.GetUTC(),
                    value.PaketProgramBeliID
                });
            }
        }

        //hapus gambar bukti pembelian paket gratis yang lebih dari dua hari
        public int DeleteBuktiBeli()
        {
            // The count includes only files actually removed from disk. A URL whose file record or
            // disk file is missing is skipped without error.
            var deleted = 0;
            // The cut-off is measured in UTC. A run at 10:00 UTC selects proofs created before
            // 10:00 UTC two days earlier.
            var duaHariKemarin = DateTime.UtcNow.AddDays(-2);
            var otherFileManager = new OtherFileManager();
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                string sql = "select bb.* from PaketProgramBeliBukti bb inner join PaketProgramBeli pb on bb.PaketProgramBeliID=pb.PaketProgramBeliID where pb.Jenis=@Jenis and bb.CreatedDate<@duaHariKemarin";
                // Only purchases of Jenis Free are considered. The database rows stay in place,
                // and only their image files are deleted.
                var buktis = connectionGlobal.Query<PaketProgramBeliBukti>(sql, new { Jenis = (int)GlobalJenisPaketProgramEnum.Free, duaHariKemarin }).ToList();
                foreach (var bukti in buktis)
                {
                    // Each proof has up to three image slots; null or empty slots are skipped.
                    foreach (var url in new[] { bukti.UrlImage1, bukti.UrlImage2, bukti.UrlImage3 }.Where(x => !string.IsNullOrEmpty(x)))
                    {
                        // The web URL is mapped back to a stored file record for the proof's
                        // MemberID to get its disk path.
                        var file = otherFileManager.GetByWebPath(url, bukti.MemberID);
                        if (file != null && File.Exists(file.FilePath))
                        {
                            File.Delete(file.FilePath);
                            deleted++;
                        }
                    }
                }
            }
            return deleted;
        }

        //rekap pendaftar (pembelian lunas) per paket program
        public async Task<List<ViewDetailProgram>> GetDashboardRekapPendaftarAsync(CurrentUser currentUser)
        {
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                // Sums JumlahPendaftar and Total per package for this MemberID. The CASTs fix the
                // summed columns to int and bigint so they map onto ViewDetailProgram.
                string sql = @"select PaketProgramID, Nama, Harga, CAST(SUM(JumlahPendaftar) AS int) AS JumlahPendaftar, CAST(SUM(Total) AS bigint) AS Total, AdaKelasOnline, AdaVideo, AdaTryout
                               from ViewDetailProgram where MemberID=@MemberID
                               group by PaketProgramID, Nama, Harga, AdaKelasOnline, AdaVideo, AdaTryout
                               ORDER BY PaketProgramID DESC";
                return (await connectionGlobal.QueryAsync<ViewDetailProgram>(sql, new { currentUser.MemberID })).ToList();
            }
        }

        //grafik nilai tryout siswa dibanding rata-rata: UTBK dari tabel hasil, CPNS dari pengerjaan
        public GrafikTryoutDto GetGrafikTryout(CurrentUser currentUser, int siswaID)
        {
            // If the current user has no Pendaftar, the method returns null rather than an empty
            // chart.
            var pendaftar = GetPendaftar(currentUser);
            if (pendaftar == null)
            {
                return null;
            }

            // The four lists are parallel: index i of each list belongs to the same chart point.
            var grafik = new GrafikTryoutDto
            {
                NamaPaket = new List<string>(),
                JumlahTryout = new List<int>(),
                NilaiTryout = new List<double>(),
                NilaiRataRata = new List<double>()
            };

            // A null Tipe is handled the same way as UTBK.
            if (!pendaftar.Tipe.HasValue || pendaftar.Tipe == (int)GlobalPendaftarEnum.UTBK)
            {
                using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
                {
                    // Results and averages are each loaded once and then matched in memory by
                    // JadwalUjianID.
                    var hasils = connectionGlobal.Query<TempTryoutKuHasilPaket>("select * from TempTryoutKuHasilPaket where SiswaID=@siswaID", new { siswaID }).ToList();
                    var rataRatas = connectionGlobal.Query<ViewNilaiRataRata>("select * from ViewNilaiRataRata ORDER BY Sesi").ToList();
                    // Points follow the averages in Sesi order. An average with no result for this
                    // siswa adds no point, and if JadwalUjianID repeats in hasils, the first match
                    // is used.
                    foreach (var rataRata in rataRatas)
                    {
                        var hasil = hasils.FirstOrDefault(x => x.JadwalUjianID == rataRata.JadwalUjianID);
                        if (hasil != null)
                        {
                            // JumlahTryout holds 1-based point numbers (1, 2, 3 and so on), not
                            // counts.
                            grafik.JumlahTryout.Add(grafik.JumlahTryout.Count + 1);
                            grafik.NilaiRataRata.Add(rataRata.Rate);
                            grafik.NilaiTryout.Add(hasil.Nilai);
                            grafik.NamaPaket.Add(hasil.NamaPaket);
                        }
                    }
                }
                return grafik;
            }

            if (pendaftar.Tipe == (int)GlobalPendaftarEnum.CPNS)
            {
                var memberID = currentUser.MemberID;
                // Only this siswa's attendance rows with StatusID 3 produce points.
                var absensis = jadwalUjianAbsensiManager.All(memberID).Where(x => x.SiswaID == siswaID && x.StatusID == 3).ToList();
                foreach (var absensi in absensis)
                {
                    var nilais = jadwalUjianNilaiManager.GetByAbsensiId(absensi.JadwalUjianAbsensiID, memberID);
                    // An attendance with no score rows adds no point.
                    if (!nilais.Any())
                    {
                        continue;
                    }

                    var jumlahSelesai = jadwalUjianAbsensiManager.GetCountSelesaiByPaketId(absensi.PaketID, memberID);
                    // The average is the sum of all scores for this attendance's PaketPelajaran
                    // IDs, divided by the number of completed attempts of the paket. For example,
                    // a total of 455 over 3 attempts rounds to 151.67.
                    var totalSkor = jadwalUjianNilaiManager.GetByPaketPelajaranIds(nilais.Select(x => x.PaketPelajaranID).ToList(), memberID).Sum(x => x.Skor.GetValueOrDefault());
                    grafik.JumlahTryout.Add(grafik.JumlahTryout.Count + 1);
                    // A count of zero gives 0 instead of a division by zero.
                    grafik.NilaiRataRata.Add(jumlahSelesai == 0 ? 0 : Math.Round(totalSkor / jumlahSelesai, 2));
                    // The siswa's own value is the sum of this attendance's scores, with a null
                    // Skor counted as 0.
                    grafik.NilaiTryout.Add(nilais.Sum(x => x.Skor.GetValueOrDefault()));
                    // The name comes from the first score row's PaketPelajaranID; it is null when
                    // no paket matches.
                    grafik.NamaPaket.Add(paketManager.GetPaketByPaketPelajaranID(nilais[0].PaketPelajaranID, memberID)?.Nama);
                }
                return grafik;
            }

            // Any other Tipe gets null.
            return null;
        }

        //grafik nilai UTBK siswa per pelajaran: kategori = tryout yang sudah dikerjakan, satu seri per pelajaran
        public GrafikDto GetGrafikTryoutPelajaran(int siswaID, CurrentUser currentUser)
        {
            using (IDbConnection connectionGlobal = GetOpenConnection("GLOBAL"))
            {
                // Ordering by JadwalUjianID and then Seq fixes both the category order and the
                // order in which pelajaran names first appear.
                string sql = "select JadwalUjianID, NamaPaket, NamaPelajaran, NilaiUTBK from TempNilaiUjianUTBK where SiswaID=@siswaID and MemberID=@MemberID ORDER BY JadwalUjianID, Seq";
                // Rows are untyped dynamic Dapper rows, which is why each column is cast below.
                var nilais = connectionGlobal.Query(sql, new { siswaID, currentUser.MemberID }).ToList();

                // One category per distinct JadwalUjianID, named after the first NamaPaket in that
                // group.
                var tryouts = nilais.GroupBy(x => (int)x.JadwalUjianID).Select(x => new { JadwalUjianID = x.Key, NamaPaket = (string)x.First().NamaPaket }).ToList();
                // The series order follows the first appearance of each NamaPelajaran.
                var pelajarans = nilais.Select(x => (string)x.NamaPelajaran).Distinct().ToList();

                // Each series holds one value per category. A pelajaran missing from a try-out, or
                // a null NilaiUTBK, gives 0. For example, with two try-outs where only the first
                // has Matematika, that series is its score followed by 0.
                return new GrafikDto
                {
                    Categories = tryouts.Select(x => x.NamaPaket).ToList(),
                    Series = pelajarans.Select(pelajaran => new DetailDto
                    {
                        Name = pelajaran,
                        Data = tryouts.Select(tryout => nilais
                            .Where(x => (int)x.JadwalUjianID == tryout.JadwalUjianID && (string)x.NamaPelajaran == pelajaran)
                            .Select(x => x.NilaiUTBK == null ? 0d : (double)Convert.ToDouble(x.NilaiUTBK))
                            .FirstOrDefault()).ToList()
                    }).ToList()
                };
            }
        }
    }
}
