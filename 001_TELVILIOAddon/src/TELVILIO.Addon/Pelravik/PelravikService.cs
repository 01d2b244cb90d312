/*
 * Backs a try-out package add-on. It handles create, read, update and delete for paket programs
 * and registrants through Dapper and SimpleCRUD, removes old purchase proof images, builds chart
 * and ranking data, and lists results for one purchase. Each public method opens its own
 * connection through GetOpenConnection, or in GetHasilPaket its own SqlConnection, and disposes it
 * before returning, so no connection is shared between calls. Many paths mix direct SQL with
 * manager classes keyed by the fixed memberID field. GetGrafikTryout and GetHasilPaket branch on a
 * Tipe value: 1 (or missing for a registrant) reads precomputed rows from TempTryoutKuHasilPaket,
 * while 2 builds results from attendance and score records.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Pelravik.Dtos;
using TELVILIO.Addon.Pelravik.Model;
using TELVILIO.Common.Extension;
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

namespace TELVILIO.Addon.Pelravik
{
    public class PelravikService
    {
        #region constructor
        /// <summary>
        /// Gates every table or column name that is concatenated into SQL, since identifiers cannot
        /// be passed as Dapper parameters. The name must start with a letter or underscore and then
        /// hold only letters, digits, underscores or dots. For example "dbo.PaketProgram" matches,
        /// but "PaketProgram Desc" fails because of the space.
        /// </summary>
        private static readonly Regex SqlIdentifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_\.]*$");
        private readonly string TELVILIOConnectionString;
        private readonly string PelravikConnectionString;
        private readonly OtherFileManager otherFileManager = new OtherFileManager();
        private readonly PaketManager paketManager = new PaketManager();
        private readonly SiswaManager siswaManager = new SiswaManager();
        private readonly JadwalUjianManager jadwalUjianManager = new JadwalUjianManager();
        private readonly JadwalUjianNilaiManager jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
        private readonly JadwalUjianAbsensiManager jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
        private readonly RawManager rawManager;
        private readonly UjianManager ujianManager = new UjianManager();
        private readonly IMapper mapper;
        /// <summary>
        /// Fixed member id passed to every manager call in this class except the CPNS branch of
        /// GetHasilPaket, which uses currentUser.MemberID instead.
        /// </summary>
        private readonly int memberID = 4;
        /// <summary>
        /// Stores both connection strings and builds the AutoMapper mapper once per service
        /// instance from MappingProfileAddon, so every Map call below shares that configuration.
        /// </summary>
        public PelravikService(string TELVILIOConnectionString, string PelravikConnectionString)
        {
            this.TELVILIOConnectionString = TELVILIOConnectionString;
            this.PelravikConnectionString = PelravikConnectionString;
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new MappingProfileAddon());
            });
            this.mapper = config.CreateMapper();
        }

        /// <summary>
        /// Any db value other than "TELVILIO", including the default "STA", opens the Pelravik
        /// connection string. The connection is returned already open, and the caller owns its
        /// disposal through the using blocks below.
        /// </summary>
        private IDbConnection GetOpenConnection(string db = "STA")
        {
            IDbConnection connection;
            if (db == "TELVILIO")
                connection = new SqlConnection(TELVILIOConnectionString);
            else
                connection = new SqlConnection(PelravikConnectionString);
            // The SimpleCRUD dialect is a static setting, so it is set again before each open so
            // that generated SQL such as paged queries uses SQL Server syntax.
            SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            connection.Open();
            return connection;
        }
        #endregion

        #region GetRecordCount
        /// <summary>
        /// Throws ArgumentException for a null, empty or non-matching name before any connection is
        /// opened, and only then concatenates the name into the COUNT query.
        /// </summary>
        public int GetRecordCount(string table)
        {
            if (string.IsNullOrEmpty(table) || !SqlIdentifier.IsMatch(table))
            {
                throw new ArgumentException("Invalid table name.", nameof(table));
            }
            using (IDbConnection connection = GetOpenConnection())
            {
                return connection.QueryFirst<int>("SELECT COUNT(*) FROM " + table);
            }
        }
        #endregion

        #region PaketProgram
        public async Task<int?> CreatePaketProgramAsync(PaketProgram value)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // SimpleCRUD InsertAsync returns the generated key as a nullable int.
                return await connection.InsertAsync(value);
            }
        }

        public async Task<PaketProgramView> GetPaketProgramAsync(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                // The details are loaded on the same open connection after the header is mapped.
                // The id is an int, so the formatted where clause can only hold digits.
                var data = await connection.GetAsync<PaketProgram>(id);
                var result = mapper.Map<PaketProgramView>(data);
                result.DataPaketProgramDetail = connection.GetList<PaketProgramDetail>(string.Format("where PaketProgramID={0}", id)).ToList();

                return result;
            }
        }

        /// <summary>
        /// Packages are filtered only when the current user matches a registrant by email with
        /// StatusID 2. A missing registrant Tipe is treated as 1, and then only packages of that
        /// Tipe with StatusID 1 are paged. Without a matching registrant the where clause stays
        /// empty and all packages are paged.
        /// </summary>
        public async Task<List<PaketProgramView>> GetPaketProgramListAsync(Common.Models.ApiRequestList value, Common.Models.CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var joins = string.Empty;
                var user = connection.GetList<Pendaftar>("where Email=@Email and StatusID=@StatusID", new { Email = currentUser.UserName, StatusID = 2 }).FirstOrDefault();
                if (user != null)
                {
                    if (!user.Tipe.HasValue)
                    {
                        user.Tipe = 1;
                    }
                    joins = string.Format("where Tipe={0} and StatusID={1}", user.Tipe, 1);
                }
                // GetOrder returns null for a missing or rejected sort column or direction, which
                // makes the paged query fall back to newest PaketProgramID first.
                var order = GetOrder(value.SortCol, value.SortDir);
                if (string.IsNullOrEmpty(order))
                {
                    order = "PaketProgramID Desc";
                }
                var result = await connection.GetListPagedAsync<PaketProgram>(value.PageIndex, value.PageSize, joins, order);
                return mapper.Map<List<PaketProgramView>>(result.ToList());
            }
        }

        /// <summary>
        /// Loads the stored row and copies only the listed fields onto it, so every other column
        /// keeps its stored value. UpdatedDate is stamped with the UTC time, and the result of
        /// UpdateAsync is returned.
        /// </summary>
        public async Task<int?> UpdatePaketProgramAsync(PaketProgramUpdate value)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var item = connection.Get<PaketProgram>(value.PaketProgramID);
                item.Nama = value.Nama;
                item.Jenis = value.Jenis;
                item.Tipe = value.Tipe;
                item.Harga = value.Harga;
                item.StatusID = value.StatusID;
                item.Keterangan = value.Keterangan;
                item.UrlImage = value.UrlImage;
                item.UpdatedBy = value.UpdatedBy;
                item.UpdatedDate = DateTime.UtcNow;
                return await connection.UpdateAsync(item);
            }
        }

        /// <summary>
        /// The row is read first because SimpleCRUD DeleteAsync takes an entity rather than a key
        /// here.
        /// </summary>
        public async Task<int?> DeletePaketProgramAsync(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var item = connection.Get<PaketProgram>(id);
                return await connection.DeleteAsync(item);
            }
        }
        #endregion

        #region PaketProgramBeliDelete
        /// <summary>
        /// Removes image files attached to purchase proofs older than two days, but only for
        /// packages with Jenis 1. Database rows are left in place, and the return value counts only
        /// files that actually existed and were removed. All three tables are read in full and
        /// filtered in memory. For example, a proof with UrlImage1 and UrlImage3 set, where only
        /// the first file exists on disk, adds 1 to the count.
        /// </summary>
        public int DeleteBuktiBeli()
        {
            // The cutoff is taken in UTC and compared directly against each proof's CreatedDate.
            var duaHariKemarin = DateTime.UtcNow.AddDays(-2);
            var deletedFiles = 0;
            using (IDbConnection conn = GetOpenConnection())
            {
                var pakets = conn.GetList<PaketProgram>().Where(x => x.Jenis == 1).Select(x => x.PaketProgramID).ToList();
                var belis = conn.GetList<PaketProgramBeli>().Where(x => pakets.Contains(x.PaketProgramID)).Select(x => x.PaketProgramBeliID).ToList();
                var buktis = conn.GetList<PaketProgramBeliBukti>().Where(x => belis.Contains(x.PaketProgramBeliID) && x.CreatedDate < duaHariKemarin).ToList();
                foreach (var bukti in buktis)
                {
                    if (!string.IsNullOrEmpty(bukti.UrlImage1))
                    {
                        deletedFiles = DeleteImg(GetPath(bukti.UrlImage1)) ? deletedFiles + 1 : deletedFiles;
                    }
                    if (!string.IsNullOrEmpty(bukti.UrlImage2))
                    {
                        deletedFiles = DeleteImg(GetPath(bukti.UrlImage2)) ? deletedFiles + 1 : deletedFiles;
                    }
                    if (!string.IsNullOrEmpty(bukti.UrlImage3))
                    {
                        deletedFiles = DeleteImg(GetPath(bukti.UrlImage3)) ? deletedFiles + 1 : deletedFiles;
                    }
                }
            }
            return deletedFiles;
        }

        /// <summary>
        /// Resolves a stored web path to a file system path through OtherFileManager for the fixed
        /// member. It returns null when no file record matches.
        /// </summary>
        private string GetPath(string webPath)
        {
            var file = otherFileManager.GetByWebPath(webPath, memberID);
            if (file != null)
            {
                return file.FilePath;
            }
            return null;
        }

        /// <summary>
        /// File.Exists returns false for a null path, so a web path that GetPath could not resolve
        /// counts as not deleted instead of throwing.
        /// </summary>
        private bool DeleteImg(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                return true;
            }
            return false;
        }
        #endregion

        #region dashboard
        /// <summary>
        /// Reads the whole ViewDetailProgram view and sorts it in memory by PaketProgramID, highest
        /// first.
        /// </summary>
        public async Task<List<ViewDetailProgram>> GetDashboardRekapPendaftarAsync()
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                return (await connection.GetListAsync<ViewDetailProgram>()).OrderByDescending(x => x.PaketProgramID).ToList();
            }
        }

        /// <summary>
        /// Maps a purchase row into PaketProgramView. It then loads every PaketProgramDetail row
        /// and keeps, in memory, those whose PaketProgramID equals the id passed in.
        /// </summary>
        public async Task<PaketProgramView> GetPaketProgramBeliAsync(int id)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var data = await connection.GetAsync<PaketProgramBeli>(id);
                var result = mapper.Map<PaketProgramView>(data);
                result.DataPaketProgramDetail = connection.GetList<PaketProgramDetail>().Where(x => x.PaketProgramID == id).ToList();

                return result;
            }
        }

        /// <summary>
        /// Chooses the chart by the current registrant's Tipe: missing or 1 gives the UTBK chart,
        /// and 2 gives the CPNS chart. When there is no registrant or the Tipe is any other value,
        /// it returns null.
        /// </summary>
        public GrafikTryoutDto GetGrafikTryout(CurrentUser currentUser, int siswaID)
        {
            var data = GetPendaftar(currentUser);
            if (data != null)
            {
                if (!data.Tipe.HasValue || data.Tipe == 1)
                {
                    return GetGrafikTryoutUTBK(siswaID);
                }
            }
            if (data != null)
            {
                if (data.Tipe == 2)
                {
                    return GetGrafikTryoutCPNS(siswaID);
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the averages in Sesi order and keeps only sessions where this student has a
        /// result, so the four lists stay index-aligned. JumlahTryout numbers the kept sessions
        /// from 1. For example, averages for schedules 10, 11 and 12, with results only for 10 and
        /// 12, give JumlahTryout [1, 2].
        /// </summary>
        public GrafikTryoutDto GetGrafikTryoutUTBK(int siswaID)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var no = 1;
                List<int> jumlahTryout = new List<int>();
                List<double> nilaiRataRata = new List<double>();
                List<double> nilaiTryout = new List<double>();
                List<string> namaPaket = new List<string>();
                var nilais = connection.GetList<ViewNilaiRataRata>().OrderBy(x => x.Sesi).ToList();
                var tryouts = connection.GetList<TempTryoutKuHasilPaket>().Where(x => x.SiswaID == siswaID).ToList();
                foreach (var nilai in nilais)
                {
                    // If the student has several result rows for the same schedule, only the first
                    // one is used.
                    var tryout = tryouts.FirstOrDefault(x => x.JadwalUjianID == nilai.JadwalUjianID);
                    if (tryout != null)
                    {
                        jumlahTryout.Add(no++);
                        nilaiRataRata.Add(Convert.ToDouble(nilai.Rate));
                        nilaiTryout.Add(Convert.ToDouble(tryout.Nilai));
                        namaPaket.Add(tryout.NamaPaket);
                    }
                }

                return new GrafikTryoutDto
                {
                    JumlahTryout = jumlahTryout,
                    NilaiRataRata = nilaiRataRata,
                    NilaiTryout = nilaiTryout,
                    NamaPaket = namaPaket,
                };
            }
        }

        /// <summary>
        /// Builds the CPNS chart from this student's attendance rows with StatusID 3. Scores,
        /// averages and package names are read through the manager classes for the fixed member
        /// rather than through this connection.
        /// </summary>
        public GrafikTryoutDto GetGrafikTryoutCPNS(int siswaID)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                var no = 1;
                List<int> jumlahTryout = new List<int>();
                List<double> nilaiRataRata = new List<double>();
                List<double> nilaiTryout = new List<double>();
                List<string> namaPaket = new List<string>();
                var absens = jadwalUjianAbsensiManager.All(memberID).Where(x => x.SiswaID == siswaID && x.StatusID == 3).ToList();
                foreach (var absen in absens)
                {
                    jumlahTryout.Add(no++);
                    var nilais = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, memberID);
                    if (nilais != null)
                    {
                        var peserta = jadwalUjianAbsensiManager.GetCountSelesaiByPaketId(absen.PaketID, memberID);
                        // The average is the summed score of every student for the same
                        // PaketPelajaran ids, divided by the number of finished attendees of the
                        // package, then rounded to two decimals. For example, a total of 1500 over
                        // 10 attendees gives 150.
                        nilaiRataRata.Add(Math.Round(jadwalUjianNilaiManager.GetByPaketPelajaranIds(nilais.Select(y => y.PaketPelajaranID).ToList(), memberID).Sum(t => t.Skor) / peserta ?? 0, 2));
                        var skor = nilais.Sum(x => x.Skor) ?? 0;
                        nilaiTryout.Add(skor);
                        // The package name is found through the PaketPelajaranID of the first
                        // score row.
                        var paket = paketManager.GetPaketByPaketPelajaranID(nilais.FirstOrDefault().PaketPelajaranID, memberID);
                        namaPaket.Add(paket.Nama);
                    }
                }
                return new GrafikTryoutDto
                {
                    JumlahTryout = jumlahTryout,
                    NilaiRataRata = nilaiRataRata,
                    NilaiTryout = nilaiTryout,
                    NamaPaket = namaPaket,
                };
            }
        }
        #endregion

        #region tryoutSummary
        /// <summary>
        /// First reads precomputed results for the package, ranked in SQL by Nilai from highest. If
        /// rows exist and detail is wanted, it attaches one detail per package subject. If no rows
        /// exist, it builds the ranking from attendance and score records through the managers and
        /// numbers it with GenerateRanking. When rows exist but detail is not wanted, they are
        /// returned as read.
        /// </summary>
        public List<RankingDTO> GetRanking(int paketID, string keyword, bool withDetail)
        {
            var paket = paketManager.GetById(paketID, memberID);
            using (IDbConnection connection = GetOpenConnection())
            {
                // ROW_NUMBER is applied after the name filter, so with a keyword each Ranking is a
                // position among the matching names only.
                var query = @"SELECT * FROM ( SELECT ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS Ranking,SiswaID,JadwalUjianID,Nilai,HasilStatus,NamaSiswa,NamaUniversitas,Jurusan from 
                                TempTryoutKuHasilPaket  where PaketID=@paketID and (isnull(@keyword,'') = '' or NamaSiswa LIKE CONCAT('%',@Keyword,'%') )) A ";
                var rankings = connection.Query<RankingDTO>(query, new { paketID, keyword }).ToList();
                if (rankings != null && rankings.Any() && withDetail)
                {
                    // The distinct schedule ids go into IN @ids, which Dapper expands into one
                    // parameter per list element.
                    var ids = rankings.GroupBy(x => x.JadwalUjianID).Select(x => x.Key).ToList();
                    query = @"SELECT PelajaranID,NamaPelajaran,NilaiUTBK,Benar,Salah,SiswaID,PaketPelajaranID FROM TempNilaiUjianUTBK WHERE JadwalUjianID in @ids And (isnull(@keyword,'') = '' or NamaSiswa LIKE CONCAT('%',@Keyword,'%') )";
                    var rankingDetailAll = connection.Query<RankingDetailDTO>(query, new { ids, keyword }).ToList();
                    foreach (var ranking in rankings)
                    {
                        var rankingDetailS = rankingDetailAll.Where(x => x.SiswaID == ranking.SiswaID).ToList();
                        var rankingDetails = new List<RankingDetailDTO>();
                        // Details follow the order of the package's subjects, so every ranking
                        // gets exactly one entry per subject. A subject with no stored detail gets
                        // a zero-filled entry.
                        foreach (var paketPelajaran in paket.DataPaketPelajaran)
                        {
                            var rankingDetail = rankingDetailS.FirstOrDefault(x => x.PaketPelajaranID == paketPelajaran.PaketPelajaranID);
                            if (rankingDetail != null)
                            {
                                rankingDetails.Add(rankingDetail);
                            }
                            else
                            {
                                rankingDetails.Add(new RankingDetailDTO { PaketPelajaranID = paketPelajaran.PaketPelajaranID, PelajaranID = paketPelajaran.PelajaranID, NamaPelajaran = paketPelajaran.NamaPelajaran, Benar = 0, Salah = 0, NilaiUTBK = 0 });
                            }
                        }
                        ranking.Details = rankingDetails;
                    }
                }
                else if (rankings == null || !rankings.Any())
                {
                    var paketPelajarans = paket.DataPaketPelajaran.ToList();
                    var paketPelajaranIds = paketPelajarans.Select(x => x.PaketPelajaranID).ToList();
                    var absensi = jadwalUjianAbsensiManager.GetByPaketId(paketID, memberID);
                    var nilais = jadwalUjianNilaiManager.GetByPaketPelajaranIds(paketPelajaranIds, memberID);
                    // A null SiswaID becomes 0 before the student lookup.
                    var siswaIds = absensi.Select(x => x.SiswaID.GetValueOrDefault()).ToList();
                    var siswas = siswaManager.GetByIds(siswaIds, memberID);
                    // The total passing grade is the sum of each subject's Passing. Null values
                    // are skipped, and all-null values give 0.
                    var passing = paketPelajarans.Sum(x => x.Passing).GetValueOrDefault();
                    foreach (var siswa in siswas)
                    {
                        var nilaiSs = nilais.Where(x => x.SiswaID == siswa.SiswaID).ToList();
                        // Sum over nullable values returns 0 rather than null for a student with
                        // no scores, so .Value does not throw here.
                        var skor = nilaiSs.Sum(x => x.Skor).Value;
                        // The status starts as "Lulus" and becomes "Belum Lulus" when the student
                        // has no scores or any subject score is below that subject's Passing. For
                        // example, with passing grades 60 and 70, scores of 65 and 68 fail on the
                        // second subject. A null Passing makes the lifted comparison false, so
                        // that subject never fails the student.
                        var hasilStatus = "Lulus";
                        if (nilaiSs.Any())
                        {
                            nilaiSs.ForEach((x) =>
                            {
                                var passingScore = paketPelajarans.FirstOrDefault(y => y.PaketPelajaranID == x.PaketPelajaranID).Passing;
                                if (x.Skor < passingScore)
                                {
                                    hasilStatus = "Belum Lulus";
                                }
                            });
                        }
                        else
                        {
                            hasilStatus = "Belum Lulus";
                        }
                        // The first attendance row of the student supplies JadwalUjianAbsensiID,
                        // which GenerateRanking then uses to break ties.
                        var item = new RankingDTO
                        {
                            JadwalUjianAbsensiID = absensi.FirstOrDefault(x => x.SiswaID == siswa.SiswaID).JadwalUjianAbsensiID,
                            NamaSiswa = siswa.Nama,
                            SiswaID = siswa.SiswaID,
                            Passing = passing,
                            Nilai = skor,
                            HasilStatus = hasilStatus,
                        };
                        if (withDetail)
                        {
                            var rankingDetails = new List<RankingDetailDTO>();
                            foreach (var paketPelajaran in paket.DataPaketPelajaran)
                            {
                                // Each subject entry starts with zero counts and score, and these
                                // are overwritten only when a score row exists for this student
                                // and subject.
                                var rankingDetail = new RankingDetailDTO();
                                rankingDetail.PaketPelajaranID = paketPelajaran.PelajaranID;
                                rankingDetail.NamaPelajaran = paketPelajaran.NamaPelajaran;
                                rankingDetail.Benar = 0;
                                rankingDetail.Salah = 0;
                                rankingDetail.NilaiUTBK = 0;
                                var nilai = nilais.FirstOrDefault(x => x.SiswaID == siswa.SiswaID && x.PaketPelajaranID == paketPelajaran.PaketPelajaranID);
                                if (nilai != null)
                                {
                                    rankingDetail.Benar = nilai.Benar.GetValueOrDefault();
                                    rankingDetail.Salah = nilai.Salah.GetValueOrDefault();
                                    rankingDetail.NilaiUTBK = nilai.Skor.GetValueOrDefault();
                                }

                                rankingDetails.Add(rankingDetail);
                            }
                            item.Details = rankingDetails;
                        }
                        // The empty list returned by the query is reused as the target for the
                        // rankings built here.
                        rankings.Add(item);
                    }

                    rankings = GenerateRanking(rankings);
                }

                return rankings;
            }
        }
        #endregion

        #region Pendaftar
        public async Task<int?> CreatePendaftarAsync(Pendaftar value)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                return await connection.InsertAsync(value);
            }
        }

        /// <summary>
        /// Returns the first registrant whose Email equals the user name and whose StatusID is 2,
        /// or null when none matches.
        /// </summary>
        public Pendaftar GetPendaftar(CurrentUser currentUser)
        {
            using (IDbConnection connection = GetOpenConnection())
            {
                return connection.GetList<Pendaftar>("where Email=@Email and StatusID=@StatusID", new { Email = currentUser.UserName, StatusID = 2 }).FirstOrDefault();
            }
        }
        #endregion

        #region TryoutKU
        /// <summary>
        /// Finds the package through the purchase id and branches on its Tipe. Tipe 1 reads
        /// precomputed rows and adds labels and rankings. Tipe 2 walks the package's schedules,
        /// reads the user's attendance and scores, and may finish an exam whose time has run out
        /// before reading its scores. Any other Tipe, or an unknown purchase, gives an empty list.
        /// </summary>
        public async Task<List<TryoutKuHasilPaketDTO>> GetHasilPaket(int paketProgramBeliID, CurrentUser currentUser)
        {
            // This single timestamp serves as the fallback exam date, as the cutoff compared with
            // EndUjian and as UpdatedDate when an exam is finished.
            DateTime DateTimeIndonesia = DateTimeExtension.GetUTC();
            List<TryoutKuHasilPaketDTO> records = new List<TryoutKuHasilPaketDTO>();
            // This connection is never opened explicitly, because Dapper opens a closed connection
            // for each query and closes it again afterwards.
            using (var cn = new SqlConnection(PelravikConnectionString))
            {
                var q = string.Format("select p.* from paketProgram p inner join paketProgramBeli pb on p.paketProgramID=pb.paketProgramID where pb.paketProgramBeliID={0}", paketProgramBeliID);
                var paketProgram = cn.Query<PaketProgram>(q).FirstOrDefault();
                if (paketProgram != null)
                {

                    if (paketProgram.Tipe == 1)
                    {
                        var sql = @"select * from TempTryoutKuHasilPaket where paketProgramBeliID=@paketProgramBeliID";
                        // Task.Run moves the synchronous Dapper query off the calling thread.
                        records = await Task.Run(() => cn.Query<TryoutKuHasilPaketDTO>(sql, new { paketProgramBeliID }).ToList());
                        if (records != null && records.Count > 0)
                        {
                            foreach (var record in records)
                            {
                                record.TipeName = "UTBK";
                                record.UpgradeReguler = paketProgram.UpgradeReguler;
                                record.UpgradePremium = paketProgram.UpgradePremium;
                                SetJenisWaktu(record.JenisWaktu, out var JenisWaktuName, out var JenisWaktuStyle);
                                record.JenisWaktuName = JenisWaktuName;
                                record.JenisWaktuStyle = JenisWaktuStyle;

                                // Only packages with Jenis 2 or 3 get peer counts, ranks and
                                // interest rankings. Jenis 1 rows keep only the labels set above.
                                if (paketProgram.Jenis == 3 || paketProgram.Jenis == 2)
                                {


                                    // The peer count covers every result row with the same
                                    // PaketID, and the rank is this purchase's ROW_NUMBER position
                                    // by Nilai among those rows.
                                    record.PesertaFromPaket = cn.QueryFirst<int>(@"select count(1) from TempTryoutKuHasilPaket where PaketID=@PaketID ", new { record.PaketID });
                                    record.RankingFromPaket = cn.Query<TryoutKuHasilPaketDTO>(@"select RankingFromPaket from ( select ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS RankingFromPaket,PaketProgramBeliID from TempTryoutKuHasilPaket  where PaketID=@PaketID ) A WHERE PaketProgramBeliID=@PaketProgramBeliID", new { record.PaketID, record.PaketProgramBeliID }).FirstOrDefault().RankingFromPaket;

                                    //generate minat
                                    var minat = cn.Query<TryoutKuHasilPaketDTO>(@"select PassingID,PassingDetailID,PaketProgramBeliPassingID from PaketProgramBeliPassing where PaketProgramBeliPassingID=@PaketProgramBeliPassingID", new { record.PaketProgramBeliPassingID }).FirstOrDefault();
                                    // The interest ranking compares only results whose purchase
                                    // chose the same PassingID and PassingDetailID.
                                    if (minat != null)
                                    {
                                        record.PassingID = minat.PassingID;
                                        record.PassingDetailID = minat.PassingDetailID;
                                        record.PesertaFromMinat = cn.QueryFirst<int>(@"select count(1) from TempTryoutKuHasilPaket a inner join PaketProgramBeliPassing b on a.PaketProgramBeliPassingID=b.PaketProgramBeliPassingID where PaketID=@PaketID and PassingID=@PassingID and PassingDetailID=@PassingDetailID  ", new { record.PaketID, record.PassingID, record.PassingDetailID });
                                        var rMinat = cn.Query<TryoutKuHasilPaketDTO>(@"select RankingFromMinat from ( select ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS RankingFromMinat,a.PaketProgramBeliID from TempTryoutKuHasilPaket  a inner join PaketProgramBeliPassing b on a.PaketProgramBeliPassingID=b.PaketProgramBeliPassingID where  PaketID=@PaketID and PassingID=@PassingID and PassingDetailID=@PassingDetailID  ) A WHERE PaketProgramBeliID=@PaketProgramBeliID", new { record.PaketID, record.PaketProgramBeliID, record.PassingID, record.PassingDetailID }).FirstOrDefault();
                                        // A purchase missing from the interest ranking is placed
                                        // last. For example, with 40 peers it gets rank 40.
                                        if (rMinat == null)
                                        {
                                            record.RankingFromMinat = record.PesertaFromMinat;
                                        }
                                        else
                                        {
                                            record.RankingFromMinat = rMinat.RankingFromMinat;
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else if (paketProgram.Tipe == 2)
                    {
                        // Each detail row carries the schedule id together with the program's
                        // Jenis and upgrade flags, taken from the joined PaketProgram.
                        var sqlDetail = "select ppd.*,pp.jenis,pp.UpgradeReguler,pp.UpgradePremium from PaketProgram pp inner join PaketProgramDetail ppd on pp.PaketProgramID = ppd.PaketProgramID inner join PaketProgramBeli ppb on pp.paketProgramID=ppb.paketProgramID where ppb.paketProgramBeliID = @paketProgramBeliID";
                        var pakets = await Task.Run(() => cn.Query<PaketProgramDetailView>(sqlDetail, new { paketProgramBeliID }).ToList());
                        if (pakets != null)
                        {
                            foreach (var item in pakets)
                            {
                                var jadwal = jadwalUjianManager.GetById(item.JadwalUjianID, currentUser.MemberID);
                                var absen = jadwalUjianAbsensiManager.Get(item.JadwalUjianID, currentUser.UserID, currentUser.MemberID);
                                if (absen != null)
                                {
                                    // Status 3 reads stored scores directly. Any other status may
                                    // still produce a result if the exam window has closed.
                                    if (absen.StatusID == 3)
                                    {
                                        var nilaiss = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, currentUser.MemberID);
                                        if (nilaiss.Any())
                                        {
                                            var hasil = new TryoutKuHasilPaketDTO
                                            {
                                                PaketID = jadwal.PaketID.GetValueOrDefault(),
                                                TipeName = "CPNS",
                                                JadwalUjianID = item.JadwalUjianID,
                                                Durasi = jadwal.Durasi,
                                                Tanggal = jadwal.Tanggal.GetValueOrDefault(DateTimeIndonesia),
                                                NamaPaket = jadwal.NamaPaket,
                                                Nilai = Math.Round(nilaiss.Sum(x => x.Skor).GetValueOrDefault(), 2),
                                                ShowRank = false,
                                            };
                                            // A positive Jenis turns on ShowRank and copies the
                                            // upgrade flags. Otherwise ShowRank stays false.
                                            if (item.Jenis > 0)
                                            {
                                                hasil.UpgradeReguler = item.UpgradeReguler;
                                                hasil.UpgradePremium = item.UpgradePremium;
                                                hasil.ShowRank = true;
                                            }
                                            records.Add(hasil);
                                        }
                                    }
                                    else
                                    {
                                        // The attendance is first marked finished, then scores are
                                        // generated, and only then are scores read. Reading
                                        // earlier would miss the new scores. A null EndUjian makes
                                        // the lifted comparison false, so the attendance is
                                        // skipped.
                                        if (absen.EndUjian < DateTimeIndonesia)
                                        {
                                            ujianManager.PostSelesai(new JadwalUjianAbsensiDTO
                                            {
                                                JadwalUjianAbsensiID = absen.JadwalUjianAbsensiID,
                                                UpdatedBy = currentUser.UserID,
                                                UpdatedDate = DateTimeIndonesia,
                                            });
                                            await this.ujianManager.GenerateNilaiUjianV2(item.JadwalUjianID, absen.JadwalUjianAbsensiID, currentUser);
                                            var nilais = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, currentUser.MemberID);
                                            if (nilais.Any())
                                            {
                                                records.Add(
                                                    new TryoutKuHasilPaketDTO
                                                    {
                                                        PaketID = jadwal.PaketID.GetValueOrDefault(),
                                                        TipeName = "CPNS",
                                                        JadwalUjianID = item.JadwalUjianID,
                                                        Durasi = jadwal.Durasi,
                                                        Tanggal = jadwal.Tanggal.GetValueOrDefault(DateTimeIndonesia),
                                                        NamaPaket = jadwal.NamaPaket,
                                                        Nilai = Math.Round(nilais.Sum(x => x.Skor).GetValueOrDefault(), 2),
                                                        PesertaFromPaket = jadwalUjianAbsensiManager.GetCountByPaketId(jadwal.PaketID, currentUser.MemberID),
                                                        RankingFromPaket = jadwalUjianAbsensiManager.GetRankByPaketId(jadwal.PaketID, absen.JadwalUjianAbsensiID, currentUser.MemberID),
                                                    });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return records;
        }
        #endregion

        #region helper
        /// <summary>
        /// Orders by Nilai from highest, breaking ties by JadwalUjianAbsensiID from lowest, and
        /// numbers the results from 1 with no shared ranks. For example, Nilai 80 with id 7, 80
        /// with id 3, and 75 give id 3 rank 1, id 7 rank 2, and the 75 rank 3.
        /// </summary>
        private List<RankingDTO> GenerateRanking(List<RankingDTO> values)
        {
            var no = 1;
            var result = values.OrderByDescending(x => x.Nilai).ThenBy(x => x.JadwalUjianAbsensiID).ToList();
            foreach (var value in result)
            {
                value.Ranking = no++;
            }
            return result;
        }

        /// <summary>
        /// Both arguments must be present, the column must match SqlIdentifier, and the direction
        /// must be asc or desc in any letter case. Anything else returns null. For example ("Nama",
        /// "DESC") gives "Nama DESC", while ("Nama", "down") gives null.
        /// </summary>
        private string GetOrder(string column, string order)
        {
            if (!string.IsNullOrEmpty(column) && !string.IsNullOrEmpty(order))
            {
                var validOrder = order.Equals("asc", StringComparison.OrdinalIgnoreCase) || order.Equals("desc", StringComparison.OrdinalIgnoreCase);
                if (!SqlIdentifier.IsMatch(column) || !validOrder)
                {
                    return null;
                }
                return column + " " + order;
            }
            return null;
        }

        /// <summary>
        /// Code 1 maps to "Terjadwal" with "label-warning", and code 2 maps to "Per Pelajaran" with
        /// "label-info". Any other code leaves both outputs as empty strings.
        /// </summary>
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

        #endregion
    }
}
