/*
 * Serves a demo add-on's program packages, registrants, try-out charts and rankings by running
 * Dapper and SimpleCRUD queries against SQL Server, with some data read through the shared manager
 * classes. Each public method opens its own connection through GetOpenConnection and disposes it
 * before returning, so no connection is shared between calls. Entities are turned into views by an
 * AutoMapper mapper built from MappingProfileAddon, and the service fills each view's detail list
 * itself. Manager calls are all scoped to the fixed memberID. Charts and rankings read precomputed
 * temp tables first; GetRanking falls back to computing scores from attendance and grade records
 * when its temp table has no rows.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Demo.Model;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Demo
{
    public class DemoService
    {
        /// <summary>
        /// Selected only when GetOpenConnection is asked for "TELVILIO"; every method here asks for
        /// "MAX".
        /// </summary>
        private readonly string TELVILIOConnectionString;
        private readonly string DemoConnectionString;
        private readonly OtherFileManager otherFileManager;
        private readonly PaketManager paketManager;
        private readonly SiswaManager siswaManager;
        private readonly JadwalUjianNilaiManager jadwalUjianNilaiManager;
        private readonly JadwalUjianAbsensiManager jadwalUjianAbsensiManager;
        private readonly IMapper mapper;
        /// <summary>
        /// Fixed member scope passed to every manager call and file lookup.
        /// </summary>
        private readonly int memberID = 1;

        public DemoService(string TELVILIOConnectionString, string DemoConnectionString)
        {
            this.TELVILIOConnectionString = TELVILIOConnectionString;
            this.DemoConnectionString = DemoConnectionString;
            otherFileManager = new OtherFileManager();
            paketManager = new PaketManager();
            jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
            jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            siswaManager = new SiswaManager();
            // Built once per service instance; the mapper is reused by every mapping call below.
            mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfileAddon());
            }).CreateMapper();
        }

        /// <summary>
        /// Any name other than "TELVILIO", including the default "MAX", opens the demo database.
        /// The SimpleCRUD dialect is a static setting, so it is set here, before the connection
        /// opens, ahead of any Insert, Get or GetListPaged call that builds SQL from it.
        /// </summary>
        private IDbConnection GetOpenConnection(string db = "MAX")
        {
            IDbConnection connection;
            if (db == "TELVILIO")
                connection = new SqlConnection(TELVILIOConnectionString);
            else
                connection = new SqlConnection(DemoConnectionString);

            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// A table name cannot be sent as a SQL parameter, so it is concatenated into the query.
        /// The pattern first admits only letters, digits, underscores, dots and brackets:
        /// "dbo.[Siswa]" passes, while a null name becomes "" and fails, because the pattern needs
        /// at least one character.
        /// </summary>
        public int GetRecordCount(string table)
        {
            if (!Regex.IsMatch(table ?? "", @"^[A-Za-z0-9_\.\[\]]+$"))
                throw new ArgumentException("Invalid table name.", nameof(table));

            using (var connection = GetOpenConnection("MAX"))
            {
                return connection.QueryFirst<int>("SELECT COUNT(*) FROM " + table);
            }
        }

        public async Task<int?> CreatePaketProgramAsync(PaketProgram value)
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                return await connection.InsertAsync(value);
            }
        }

        public async Task<PaketProgramView> GetPaketProgramAsync(int id)
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                var paketProgram = await connection.GetAsync<PaketProgram>(id);
                var result = mapper.Map<PaketProgramView>(paketProgram);
                // Every detail row is loaded and then filtered in memory by the program id.
                result.DataPaketProgramDetail = connection.GetList<PaketProgramDetail>().Where(x => x.PaketProgramID == id).ToList();
                return result;
            }
        }

        /// <summary>
        /// A user who is an active registrant (StatusID 2) sees only programs of their own Tipe
        /// with StatusID 1; a missing Tipe counts as 1. Any other user gets an unfiltered list. The
        /// sort comes from GetOrder and falls back to newest id first.
        /// </summary>
        public async Task<List<PaketProgramView>> GetPaketProgramListAsync(ApiRequestList value, CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                string conditions = string.Empty;
                var pendaftar = connection.GetList<Pendaftar>().FirstOrDefault(x => x.Email == currentUser.UserName && x.StatusID.GetValueOrDefault() == 2);
                if (pendaftar != null)
                {
                    if (!pendaftar.Tipe.HasValue)
                        pendaftar.Tipe = 1;
                    conditions = string.Format("where Tipe={0} and StatusID={1}", pendaftar.Tipe, 1);
                }

                string orderBy = GetOrder(value.SortCol, value.SortDir);
                if (string.IsNullOrEmpty(orderBy))
                    orderBy = "PaketProgramID Desc";

                var list = await connection.GetListPagedAsync<PaketProgram>(value.PageIndex, value.PageSize, conditions, orderBy);
                return mapper.Map<List<PaketProgramView>>(list.ToList());
            }
        }

        /// <summary>
        /// Reads the stored row and overwrites only the listed fields, so columns not copied keep
        /// their stored values. UpdatedDate is stamped in UTC, and the SimpleCRUD update count is
        /// returned.
        /// </summary>
        public async Task<int?> UpdatePaketProgramAsync(PaketProgramUpdate value)
        {
            int? result = 0;
            using (var connection = GetOpenConnection("MAX"))
            {
                var paketProgram = connection.Get<PaketProgram>(value.PaketProgramID);
                paketProgram.Nama = value.Nama;
                paketProgram.Jenis = value.Jenis;
                paketProgram.Tipe = value.Tipe;
                paketProgram.Harga = value.Harga;
                paketProgram.StatusID = value.StatusID;
                paketProgram.Keterangan = value.Keterangan;
                paketProgram.UrlImage = value.UrlImage;
                paketProgram.UpdatedBy = value.UpdatedBy;
                paketProgram.UpdatedDate = DateTime.UtcNow;
                result = await connection.UpdateAsync(paketProgram);
            }
            return result;
        }

        /// <summary>
        /// Loads the entity first because SimpleCRUD's DeleteAsync takes an entity rather than an
        /// id.
        /// </summary>
        public async Task<int?> DeletePaketProgramAsync(int id)
        {
            int? result = 0;
            using (var connection = GetOpenConnection("MAX"))
            {
                var paketProgram = connection.Get<PaketProgram>(id);
                result = await connection.DeleteAsync(paketProgram);
            }
            return result;
        }

        /// <summary>
        /// Removes the image files of purchase proofs more than two days old (UTC) that belong to
        /// programs with Jenis 1. Proofs with no CreatedDate are skipped, and the proof rows
        /// themselves stay in the database. The result counts the files actually removed: a proof
        /// with three URLs, two of which resolve to existing files, adds 2.
        /// </summary>
        public int DeleteBuktiBeli()
        {
            int deleted = 0;
            DateTime duaHariKemarin = DateTime.UtcNow.AddDays(-2);
            using (var connection = GetOpenConnection("MAX"))
            {
                var pakets = connection.GetList<PaketProgram>().Where(x => x.Jenis == 1).Select(x => x.PaketProgramID).ToList();
                var belis = connection.GetList<PaketProgramBeli>().Where(x => pakets.Contains(x.PaketProgramID)).Select(x => x.PaketProgramBeliID).ToList();
                var buktis = connection.GetList<PaketProgramBeliBukti>()
                    .Where(x => belis.Contains(x.PaketProgramBeliID) && x.CreatedDate.HasValue && x.CreatedDate.GetValueOrDefault() < duaHariKemarin)
                    .ToList();

                foreach (var bukti in buktis)
                {
                    if (!string.IsNullOrEmpty(bukti.UrlImage1))
                        deleted = DeleteImg(GetPath(bukti.UrlImage1)) ? deleted + 1 : deleted;
                    if (!string.IsNullOrEmpty(bukti.UrlImage2))
                        deleted = DeleteImg(GetPath(bukti.UrlImage2)) ? deleted + 1 : deleted;
                    if (!string.IsNullOrEmpty(bukti.UrlImage3))
                        deleted = DeleteImg(GetPath(bukti.UrlImage3)) ? deleted + 1 : deleted;
                }
            }
            return deleted;
        }

        /// <summary>
        /// Resolves a stored web path to a disk path through the file manager. Unknown paths give
        /// null, and DeleteImg then reports false, because File.Exists(null) is false.
        /// </summary>
        private string GetPath(string webPath)
        {
            var otherFile = otherFileManager.GetByWebPath(webPath, memberID);
            if (otherFile != null)
                return otherFile.FilePath;
            return null;
        }

        private bool DeleteImg(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                return true;
            }
            return false;
        }

        public async Task<List<ViewDetailProgram>> GetDashboardRekapPendaftarAsync()
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                // The whole view is fetched, then sorted by program id in memory.
                return (await connection.GetListAsync<ViewDetailProgram>()).OrderByDescending(x => x.PaketProgramID).ToList();
            }
        }

        public async Task<PaketProgramView> GetPaketProgramBeliAsync(int id)
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                var paketProgramBeli = await connection.GetAsync<PaketProgramBeli>(id);
                var result = mapper.Map<PaketProgramView>(paketProgramBeli);
                // Details are matched on the purchase's PaketProgramID, not on the purchase id
                // itself.
                result.DataPaketProgramDetail = connection.GetList<PaketProgramDetail>().Where(x => x.PaketProgramID == paketProgramBeli.PaketProgramID).ToList();
                return result;
            }
        }

        /// <summary>
        /// Picks the chart by the registrant's Tipe: missing or 1 gives UTBK, 2 gives CPNS. No
        /// active registrant, or any other Tipe, returns null.
        /// </summary>
        public GrafikTryoutDto GetGrafikTryout(CurrentUser currentUser, int siswaID)
        {
            var pendaftar = GetPendaftar(currentUser);
            if (pendaftar != null && (!pendaftar.Tipe.HasValue || pendaftar.Tipe.GetValueOrDefault() == 1))
                return GetGrafikTryoutUTBK(siswaID);
            if (pendaftar != null && pendaftar.Tipe.GetValueOrDefault() == 2)
                return GetGrafikTryoutCPNS(siswaID);
            return null;
        }

        public GrafikTryoutDto GetGrafikTryoutUTBK(int siswaID)
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                int sesi = 1;
                var jumlahTryout = new List<int>();
                var nilaiRataRata = new List<double>();
                var nilaiTryout = new List<double>();
                var namaPaket = new List<string>();

                // Ordering by Sesi makes the running counter sesi follow session order.
                var rataRatas = connection.GetList<ViewNilaiRataRata>().OrderBy(x => x.Sesi).ToList();
                var hasils = connection.GetList<TempTryoutKuHasilPaket>().Where(x => x.SiswaID == siswaID).ToList();

                foreach (var rataRata in rataRatas)
                {
                    // A number is added for every session, but the other three lists grow only
                    // when the student has a result. If there are three sessions and only the
                    // second was taken, JumlahTryout is [1,2,3] while the others hold one entry.
                    jumlahTryout.Add(sesi++);
                    var hasil = hasils.FirstOrDefault(x => x.JadwalUjianID == rataRata.JadwalUjianID);
                    if (hasil != null)
                    {
                        nilaiRataRata.Add((double)rataRata.Rate);
                        nilaiTryout.Add((double)hasil.Nilai);
                        namaPaket.Add(hasil.NamaPaket);
                    }
                }

                return new GrafikTryoutDto
                {
                    JumlahTryout = jumlahTryout,
                    NilaiRataRata = nilaiRataRata,
                    NilaiTryout = nilaiTryout,
                    NamaPaket = namaPaket
                };
            }
        }

        public GrafikTryoutDto GetGrafikTryoutCPNS(int siswaID)
        {
            using (GetOpenConnection("MAX"))
            {
                int sesi = 1;
                var jumlahTryout = new List<int>();
                var nilaiRataRata = new List<double>();
                var nilaiTryout = new List<double>();
                var namaPaket = new List<string>();

                // Only this student's attendance rows with StatusID 3 are charted, in the order
                // the manager returns them.
                var absensis = jadwalUjianAbsensiManager.All(memberID).Where(x => x.SiswaID == siswaID && x.StatusID == 3).ToList();
                foreach (var absensi in absensis)
                {
                    jumlahTryout.Add(sesi++);
                    var nilais = jadwalUjianNilaiManager.GetByAbsensiId(absensi.JadwalUjianAbsensiID, memberID);
                    if (nilais != null)
                    {
                        // The average is the total Skor of all grades for the paper's subject ids,
                        // divided by the package's count of finished attempts, rounded to 2
                        // places. For example, 450 over 6 gives 75. A count of 0 makes the double
                        // division give infinity or NaN instead of throwing.
                        double jumlahSelesai = jadwalUjianAbsensiManager.GetCountSelesaiByPaketId(absensi.PaketID, memberID);
                        double? totalSkor = jadwalUjianNilaiManager
                            .GetByPaketPelajaranIds(nilais.Select(y => y.PaketPelajaranID).ToList(), memberID, null)
                            .Sum(t => t.Skor);
                        double? rataRata = totalSkor / jumlahSelesai;
                        nilaiRataRata.Add(Math.Round(rataRata.GetValueOrDefault(), 2));
                        // The student's own score is the sum of their subject scores; null scores
                        // are skipped by Sum.
                        nilaiTryout.Add(nilais.Sum(x => x.Skor).GetValueOrDefault());
                        // The package name is found from the first grade's subject id.
                        var paket = paketManager.GetPaketByPaketPelajaranID(nilais.FirstOrDefault().PaketPelajaranID, memberID);
                        namaPaket.Add(paket.Nama);
                    }
                }

                return new GrafikTryoutDto
                {
                    JumlahTryout = jumlahTryout,
                    NilaiRataRata = nilaiRataRata,
                    NilaiTryout = nilaiTryout,
                    NamaPaket = namaPaket
                };
            }
        }

        /// <summary>
        /// Ranks students in a package by Nilai. The first source is TempTryoutKuHasilPaket, where
        /// ROW_NUMBER assigns the ranks; a null or empty keyword matches every name, and any other
        /// keyword matches names that contain it.
        /// </summary>
        public List<RankingDTO> GetRanking(int paketID, string keyword, bool withDetail)
        {
            var paket = paketManager.GetById(paketID, memberID);
            using (var connection = GetOpenConnection("MAX"))
            {
                string sql = "SELECT * FROM ( SELECT ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS Ranking,SiswaID,JadwalUjianID,Nilai,HasilStatus,NamaSiswa,NamaUniversitas,Jurusan from TempTryoutKuHasilPaket  where PaketID=@paketID and (isnull(@keyword,'') = '' or NamaSiswa LIKE CONCAT('%',@Keyword,'%') )) A ";
                var result = connection.Query<RankingDTO>(sql, new { paketID, keyword }).ToList();

                if ((result != null && result.Any()) & withDetail)
                {
                    // Details are fetched once for all distinct schedule ids and then split per
                    // student in memory.
                    var ids = result.GroupBy(x => x.JadwalUjianID).Select(x => x.Key).ToList();
                    sql = "SELECT PelajaranID,NamaPelajaran,NilaiUTBK,Benar,Salah,SiswaID,PaketPelajaranID FROM TempNilaiUjianUTBK WHERE JadwalUjianID in @ids And (isnull(@keyword,'') = '' or NamaSiswa LIKE CONCAT('%',@Keyword,'%') )";
                    var details = connection.Query<RankingDetailDTO>(sql, new { ids, keyword }).ToList();

                    foreach (var record in result)
                    {
                        var detailSiswa = details.Where(x => x.SiswaID == record.SiswaID).ToList();
                        var recordDetails = new List<RankingDetailDTO>();
                        // Details follow the package's own subject order, and any subject without
                        // a row gets a zero entry, so every record has one entry per subject.
                        foreach (var paketPelajaran in paket.DataPaketPelajaran)
                        {
                            var detail = detailSiswa.FirstOrDefault(x => x.PaketPelajaranID == paketPelajaran.PaketPelajaranID);
                            if (detail != null)
                            {
                                recordDetails.Add(detail);
                            }
                            else
                            {
                                recordDetails.Add(new RankingDetailDTO
                                {
                                    PaketPelajaranID = paketPelajaran.PaketPelajaranID,
                                    PelajaranID = paketPelajaran.PelajaranID,
                                    NamaPelajaran = paketPelajaran.NamaPelajaran,
                                    Benar = 0,
                                    Salah = 0,
                                    NilaiUTBK = 0
                                });
                            }
                        }
                        record.Details = recordDetails;
                    }
                    return result;
                }

                // From here on, ranks are computed because the temp table had no rows for this
                // package.
                if (result != null && result.Any())
                    return result;

                var paketPelajarans = paket.DataPaketPelajaran.ToList();
                var paketPelajaranIds = paketPelajarans.Select(x => x.PaketPelajaranID).ToList();
                var absensis = jadwalUjianAbsensiManager.GetByPaketId(paketID, memberID, "");
                var nilais = jadwalUjianNilaiManager.GetByPaketPelajaranIds(paketPelajaranIds, memberID, null);
                var siswaIds = absensis.Select(x => x.SiswaID.GetValueOrDefault()).ToList();
                var siswas = siswaManager.GetByIds(siswaIds, memberID);
                // The pass mark shown is the sum of the subject pass marks.
                double passing = paketPelajarans.Sum(x => x.Passing).GetValueOrDefault();

                foreach (var siswa in siswas)
                {
                    var nilaiSiswa = nilais.Where(x => x.SiswaID == siswa.SiswaID).ToList();
                    // Sum over nullable scores gives 0 for an empty list, so .Value yields 0
                    // rather than failing.
                    double nilai = nilaiSiswa.Sum(x => x.Skor).Value;
                    string hasilStatus = "Lulus";
                    if (nilaiSiswa.Any())
                    {
                        nilaiSiswa.ForEach(x =>
                        {
                            double? passingPelajaran = paketPelajarans.FirstOrDefault(y => y.PaketPelajaranID == x.PaketPelajaranID).Passing;
                            // A null score or pass mark makes this lifted comparison false, so
                            // that subject does not set "Belum Lulus".
                            if (x.Skor < passingPelajaran)
                                hasilStatus = "Belum Lulus";
                        });
                    }
                    else
                    {
                        // A student with no grades at all never passes.
                        hasilStatus = "Belum Lulus";
                    }

                    var ranking = new RankingDTO
                    {
                        JadwalUjianAbsensiID = absensis.FirstOrDefault(x => x.SiswaID == siswa.SiswaID).JadwalUjianAbsensiID,
                        NamaSiswa = siswa.Nama,
                        SiswaID = siswa.SiswaID,
                        Passing = passing,
                        Nilai = nilai,
                        HasilStatus = hasilStatus
                    };

                    if (withDetail)
                    {
                        var rankingDetails = new List<RankingDetailDTO>();
                        foreach (var paketPelajaran in paket.DataPaketPelajaran)
                        {
                            var detail = new RankingDetailDTO();
                            detail.PaketPelajaranID = paketPelajaran.PelajaranID;
                            detail.NamaPelajaran = paketPelajaran.NamaPelajaran;
                            detail.Benar = 0;
                            detail.Salah = 0;
                            detail.NilaiUTBK = 0;
                            var nilaiPelajaran = nilais.FirstOrDefault(x => x.SiswaID == siswa.SiswaID && x.PaketPelajaranID == paketPelajaran.PaketPelajaranID);
                            if (nilaiPelajaran != null)
                            {
                                detail.Benar = nilaiPelajaran.Benar.GetValueOrDefault();
                                detail.Salah = nilaiPelajaran.Salah.GetValueOrDefault();
                                detail.NilaiUTBK = nilaiPelajaran.Skor.GetValueOrDefault();
                            }
                            rankingDetails.Add(detail);
                        }
                        ranking.Details = rankingDetails;
                    }
                    result.Add(ranking);
                }

                // GenerateRanking assigns the ranks here, because this path has no ROW_NUMBER from
                // SQL.
                result = GenerateRanking(result);
                return result;
            }
        }

        public async Task<int?> CreatePendaftarAsync(Pendaftar value)
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                return await connection.InsertAsync(value);
            }
        }

        public Pendaftar GetPendaftar(CurrentUser currentUser)
        {
            using (var connection = GetOpenConnection("MAX"))
            {
                // Every registrant row is loaded and filtered in memory; null is returned when no
                // active (StatusID 2) match exists.
                return connection.GetList<Pendaftar>().FirstOrDefault(x => x.Email == currentUser.UserName && x.StatusID.GetValueOrDefault() == 2);
            }
        }

        /// <summary>
        /// Sorts by Nilai descending, breaks ties by lower JadwalUjianAbsensiID, and numbers the
        /// rows 1, 2, 3 with no shared ranks. For scores 80, 80 and 70 with attendance ids 12, 5
        /// and 9, id 5 ranks 1, id 12 ranks 2 and id 9 ranks 3.
        /// </summary>
        private List<RankingDTO> GenerateRanking(List<RankingDTO> values)
        {
            int ranking = 1;
            var ordered = values.OrderByDescending(x => x.Nilai).ThenBy(x => x.JadwalUjianAbsensiID).ToList();
            foreach (var item in ordered)
            {
                item.Ranking = ranking++;
            }
            return ordered;
        }

        /// <summary>
        /// Builds an ORDER BY fragment only when both parts are given, the column is a plain
        /// identifier and the direction is asc or desc in any case. ("Nama","DESC") gives "Nama
        /// DESC"; ("Nama;x","asc") gives null, and the caller then uses its default.
        /// </summary>
        private string GetOrder(string column, string order)
        {
            if (!string.IsNullOrEmpty(column) && !string.IsNullOrEmpty(order))
            {
                if (!Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                    return null;
                if (!order.Equals("asc", StringComparison.OrdinalIgnoreCase) && !order.Equals("desc", StringComparison.OrdinalIgnoreCase))
                    return null;
                return column + " " + order;
            }
            return null;
        }
    }
}
