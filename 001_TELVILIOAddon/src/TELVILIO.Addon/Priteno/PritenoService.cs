/*
 * Data access for the Priteno addon: CRUD on registrants and packages, cleanup of old
 * purchase-proof image files, dashboard and chart reads, and a score ranking. Each public method
 * opens its own SQL Server connection through GetOpenConnection and disposes it before returning,
 * so no connection is shared between calls. GetList calls read whole tables and filter in memory
 * with LINQ, while the ranking uses hand-written SQL. File paths and package subjects come from
 * OtherFileManager and PaketManager under the fixed memberID.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Priteno.Model;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Priteno
{

    public class PritenoService
    {
        readonly string TELVILIOConnectionString;
        readonly string PritenoConnectionString;
        readonly OtherFileManager otherFileManager;
        readonly PaketManager paketManager;
        readonly IMapper mapper;
        /// <summary>
        /// Fixed member id passed to both the OtherFileManager and PaketManager lookups.
        /// </summary>
        readonly int memberID = 3;

        public PritenoService(string TELVILIOConnectionString, string PritenoConnectionString)
        {
            this.TELVILIOConnectionString = TELVILIOConnectionString;
            this.PritenoConnectionString = PritenoConnectionString;
            this.otherFileManager = new OtherFileManager();
            this.paketManager = new PaketManager();
            // Each service instance builds its own mapper from MappingProfileAddon.
            mapper = new MapperConfiguration(cfg => cfg.AddProfile<MappingProfileAddon>()).CreateMapper();
        }

        /// <summary>
        /// Opens the TELVILIO database only for the exact name "TELVILIO"; any other name,
        /// including the "OPTM" every method here passes, opens the Priteno database. The
        /// connection comes back open and the caller must dispose it.
        /// </summary>
        IDbConnection GetOpenConnection(string db = "OPTM")
        {
            IDbConnection connection = null;
            if (db == "TELVILIO")
                connection = new SqlConnection(TELVILIOConnectionString);
            else
                connection = new SqlConnection(PritenoConnectionString);

            // SetDialect is static, so it sets SQL Server syntax for all SimpleCRUD calls in the
            // process, not just this connection.
            Dapper.SimpleCRUD.SetDialect(SimpleCRUD.Dialect.SQLServer);
            connection.Open();

            return connection;
        }

        /*******************  Pendaftar *****************/
        public async Task<int?> CreatePendaftar(Pendaftar value)
        {
            using (var connection = GetOpenConnection("OPTM"))
            {
                // One timestamp serves both fields so expiry is exactly a day after creation, e.g.
                // created at 10:00 UTC expires at 10:00 UTC the next day.
                var dateUtc = DateTime.UtcNow;
                // Status, expiry and audit values overwrite whatever the caller sent.
                value.StatusID = 1;
                value.ExpiredDate = dateUtc.AddDays(1);
                value.CreatedBy = 1;
                value.CreatedDate = dateUtc;
                return await connection.InsertAsync<Model.Pendaftar>(value);
            }
        }
        /*******************  Paketprogram *****************/
        public async Task<int?> CreatePaketProgramAsync(Priteno.Model.PaketProgram value)
        {
            using (var connection = GetOpenConnection("OPTM"))
            {
                // Inserted as given; unlike CreatePendaftar, no status or audit field is filled
                // here.
                return await connection.InsertAsync<Priteno.Model.PaketProgram>(value);
            }
        }
        public async Task<PaketProgramView> GetPaketProgramAsync(int id)
        {
            using (var connection = GetOpenConnection("OPTM"))
            {
                var result = await connection.GetAsync<Priteno.Model.PaketProgram>(id);
                var r = mapper.Map<PaketProgramView>(result);
                r.DataPaketProgramDetail = connection.GetList<PaketProgramDetail>().Where(x => x.PaketProgramID == id).ToList();
                return r;
            }
        }

        public async Task<int?> UpdatePaketProgramAsync(PaketProgramUpdate value)
        {
            int? rowsAffected = 0;
            using (var connection = GetOpenConnection("OPTM"))
            {
                // Read-modify-write: CreatedBy and CreatedDate keep their stored values, the
                // listed columns take the caller's, and UpdatedDate is stamped with UTC now.
                var paketProgram = connection.Get<Priteno.Model.PaketProgram>(value.PaketProgramID);
                paketProgram.Nama = value.Nama;
                paketProgram.Jenis = value.Jenis;
                paketProgram.Harga = value.Harga;
                paketProgram.StatusID = value.StatusID;
                paketProgram.KategoriPassingID = value.KategoriPassingID;
                paketProgram.Keterangan = value.Keterangan;
                paketProgram.UrlImage = value.UrlImage;
                paketProgram.UpdatedBy = value.UpdatedBy;
                paketProgram.UpdatedDate = DateTime.UtcNow;
                var rowsAffects = await connection.UpdateAsync<Priteno.Model.PaketProgram>(paketProgram);
                rowsAffected = rowsAffects;
            }
            return rowsAffected;
        }
        public async Task<int?> DeletePaketProgramAsync(int id)
        {
            int? rowsAffected = 0;
            using (var connection = GetOpenConnection("OPTM"))
            {
                // The stored row is loaded first and that entity is passed to the delete, which
                // removes it by key.
                var paketProgram = connection.Get<Priteno.Model.PaketProgram>(id);
                var rowsAffects = await connection.DeleteAsync<Priteno.Model.PaketProgram>(paketProgram);
                rowsAffected = rowsAffects;
            }
            return rowsAffected;
        }
        /// <summary>
        /// Removes image files, not database rows, for purchase proofs older than two days on
        /// packages with Jenis 1, and returns how many files were actually deleted. Package ids
        /// select purchase ids, which select proofs, each with up to three image URLs.
        /// </summary>
        public int DeleteBuktiBeli()
        {
            var rowsAffected = 0;
            // Only proofs with CreatedDate strictly before this UTC cutoff qualify.
            var duaHariKemarin = DateTime.UtcNow.AddDays(-2);
            using (var connection = GetOpenConnection("OPTM"))
            {
                var pakets = connection.GetList<Priteno.Model.PaketProgram>()
                           .Where(x => x.Jenis == 1)
                           .Select(x => x.PaketProgramID).ToList();

                var belis = connection.GetList<Priteno.Model.PaketProgramBeli>()
                           .Where(x => pakets.Contains(x.PaketProgramID))
                           .Select(x => x.PaketProgramBeliID).ToList();

                var buktis = connection.GetList<Priteno.Model.PaketProgramBeliBukti>()
                           .Where(x => belis.Contains(x.PaketProgramBeliID) && x.CreatedDate < duaHariKemarin);
                foreach (var itemBukti in buktis.ToList())
                {
                    if (!string.IsNullOrEmpty(itemBukti.UrlImage1))
                    {
                        // Counts only files that existed; an unregistered URL gives a null path,
                        // for which File.Exists returns false. E.g. a proof with images 1 and 3 on
                        // disk adds 2.
                        rowsAffected = DeleteImg(GetPath(itemBukti.UrlImage1)) ? rowsAffected + 1 : rowsAffected;
                    }
                    if (!string.IsNullOrEmpty(itemBukti.UrlImage2))
                    {
                        rowsAffected = DeleteImg(GetPath(itemBukti.UrlImage2)) ? rowsAffected + 1 : rowsAffected;
                    }
                    if (!string.IsNullOrEmpty(itemBukti.UrlImage3))
                    {
                        rowsAffected = DeleteImg(GetPath(itemBukti.UrlImage3)) ? rowsAffected + 1 : rowsAffected;
                    }
                }
            }
            return rowsAffected;
        }
        /// <summary>
        /// Resolves a stored web URL to its disk path through OtherFileManager under memberID, or
        /// null when no file record matches.
        /// </summary>
        private String GetPath(string webPath)
        {
            var fileOther = otherFileManager.GetByWebPath(webPath, memberID);
            if (fileOther != null)
            {
                return fileOther.FilePath;
            }
            return null;
        }
        /// <summary>
        /// True only when the file existed and File.Delete returned; an exception from File.Delete
        /// propagates to DeleteBuktiBeli.
        /// </summary>
        private bool DeleteImg(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
                return true;
            }
            return false;
        }

        public async Task<List<ViewDetailProgram>> GetDashboardRekapPendaftarAsync()
        {
            using (var connection = GetOpenConnection("OPTM"))
            {
                var result = await connection.GetListAsync<ViewDetailProgram>();
                // Newest packages first, by descending PaketProgramID.
                return result.OrderByDescending(x => x.PaketProgramID).ToList();
            }
        }

        /// <summary>
        /// Looks up a purchase by id, maps it into a package view and attaches the detail rows of
        /// the package that purchase refers to.
        /// </summary>
        public async Task<PaketProgramView> GetPaketProgramBeliAsync(int id)
        {
            using (var connection = GetOpenConnection("OPTM"))
            {
                var result = await connection.GetAsync<Priteno.Model.PaketProgramBeli>(id);
                var r = mapper.Map<PaketProgramView>(result);
                r.DataPaketProgramDetail = connection.GetList<PaketProgramDetail>().Where(x => x.PaketProgramID == result.PaketProgramID).ToList();
                return r;
            }
        }

        /// <summary>
        /// Builds chart series for one student: sessions are walked in Sesi order, and each one the
        /// student has a result for adds a position, the session's average rate, the student's
        /// score and the package name. E.g. sessions A, B, C with results for A and C give
        /// JumlahTryout [1, 2].
        /// </summary>
        public GrafikTryoutDto GetGrafikTryout(int siswaID)
        {
            using (var connection = GetOpenConnection("OPTM"))
            {
                var i = 1;
                var r = new List<int>();
                var rData = new List<int>();
                var rNilai = new List<int>();
                var rNamaPaket = new List<string>();
                var groupByNilai = connection.GetList<ViewNilaiRataRata>().OrderBy(x => x.Sesi).ToList();
                var result = connection.GetList<TempTryoutKuHasilPaket>().Where(x => x.SiswaID == siswaID).ToList();

                foreach (var item in groupByNilai)
                {
                    // If the student has several rows for one session, only the first is used.
                    var data = result.FirstOrDefault(x => x.JadwalUjianID == item.JadwalUjianID);
                    if (data != null)
                    {
                        r.Add(i);
                        rData.Add(item.Rate);
                        rNilai.Add(data.Nilai);
                        rNamaPaket.Add(data.NamaPaket);
                        i++;
                    }
                }
                return new GrafikTryoutDto()
                {
                    JumlahTryout = r,
                    NilaiRataRata = rData,
                    NilaiTryout = rNilai,
                    NamaPaket = rNamaPaket,
                };
            }
        }


        //----------------------------------- Ranking -----------------------------------------

        public List<RankingDTO> GetRanking(int paketID, string keyword, bool withDetail)
        {
            // The package's DataPaketPelajaran fixes the order and length of every student's
            // Details list below.
            var paket = paketManager.GetById(paketID, memberID);

            using (var connection = GetOpenConnection("OPTM"))
            {
                // ROW_NUMBER runs inside the subquery after the WHERE filter, so with a keyword
                // students are ranked only among matching names; e.g. three matches are ranked 1
                // to 3 whatever their place overall. Equal scores still get distinct consecutive
                // numbers.
                var sql = "SELECT * FROM ( ";
                sql += "SELECT ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS Ranking," +
                                "SiswaID,JadwalUjianID,Nilai,HasilStatus,NamaSiswa,NamaUniversitas,Jurusan ";
                sql += "from TempTryoutKuHasilPaket ";
                // A null or empty keyword turns the name filter off.
                sql += " where PaketID=@paketID and (isnull(@keyword,'') = '' or NamaSiswa LIKE CONCAT('%',@Keyword,'%') )";
                sql += ") A ";
                var result = connection.Query<RankingDTO>(sql, new { paketID, Keyword = keyword }).ToList();

                // Per-subject details are attached only when withDetail is true.
                if (result != null & withDetail)
                {
                    // Distinct session ids of the ranked rows; Dapper expands this list for the IN
                    // clause into one parameter per element.
                    var idgroup = result.GroupBy(x => x.JadwalUjianID).Select(x => x.Key).ToList();

                    sql = "SELECT PelajaranID,NamaPelajaran,NilaiUTBK,Benar,Salah,SiswaID,PaketPelajaranID ";
                    sql += "FROM TempNilaiUjianUTBK WHERE JadwalUjianID in @ids And (isnull(@keyword,'') = '' or NamaSiswa LIKE CONCAT('%',@Keyword,'%') )";

                    var LaporanNilaiTryout = connection.Query<RankingDetailDTO>(sql, new { ids = idgroup, Keyword = keyword }).ToList();
                    foreach (var record in result)
                    {
                        // Details are matched to a ranking row by SiswaID only.
                        var details = LaporanNilaiTryout.Where(x => x.SiswaID == record.SiswaID).ToList();
                        var Lists = new List<RankingDetailDTO>();
                        // Each package subject gets the student's row if present, else a
                        // zero-filled entry, so all Details lists line up; e.g. with three
                        // subjects and a score only in the second: zeros, row, zeros.
                        foreach (var paketPelajaran in paket.DataPaketPelajaran)
                        {
                            var detail = details.FirstOrDefault(x => x.PaketPelajaranID == paketPelajaran.PaketPelajaranID);
                            if (detail != null)
                            {
                                Lists.Add(detail);
                                continue;
                            }
                            Lists.Add(new RankingDetailDTO()
                            {
                                PaketPelajaranID = paketPelajaran.PaketPelajaranID,
                                PelajaranID = paketPelajaran.PelajaranID,
                                NamaPelajaran = paketPelajaran.NamaPelajaran,
                                Benar = 0,
                                Salah = 0,
                                NilaiUTBK = 0,
                            });
                        }
                        record.Details = Lists;
                    }
                }
                return result;
            }
        }

        //----------------------------------- Ranking -----------------------------------------
    }



}
