/*
 * Builds a per-student psychotest report for one exam schedule. Rows come from the
 * TempNilaiPsikotestPsd table through Dapper, and each row then gets a recommendation and a stream
 * suggestion in memory. GetTempNilaiPsikotestPsd runs the flow: it opens its own connection and
 * fetches the schedule through JadwalUjianManager to get the class name. For every row it calls
 * GetKriteria and GetSaranJurusan, then passes the GetKriteria result and the class name to
 * GetRekomendasi. GetRekomendasi uses that four-letter ranking as a key into one of two tables of
 * HTML snippets. Nothing is written back to the database.
 */
using AutoMapper;
using Dapper;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace TELVILIO.Addon.Global.Manager
{
    public class ReportGlobalManager
    {
        /// <summary>
        /// Each query opens a fresh connection from this string.
        /// </summary>
        private readonly string GlobalConnectionString;
        private readonly JadwalUjianManager jadwalUjianManager;

        public ReportGlobalManager(string GlobalConnectionString)
        {
            this.GlobalConnectionString = GlobalConnectionString;
            // Created once per manager and reused to look up the exam schedule whose class name
            // selects the recommendation table.
            jadwalUjianManager = new JadwalUjianManager();
        }
        /// <summary>
        /// Returns a connection that is already open; the caller owns it and must dispose it, as
        /// GetTempNilaiPsikotestPsd does with using. Every call also sets the static SimpleCRUD
        /// dialect to SQL Server.
        /// </summary>
        private IDbConnection GetOpenConnection()
        {
            var Connection = new SqlConnection(GlobalConnectionString);
            Dapper.SimpleCRUD.SetDialect(Dapper.SimpleCRUD.Dialect.SQLServer);
            Connection.Open();
            return Connection;
        }

        /// <summary>
        /// Returns the member's rows for one schedule, ordered by student name, with Rekomendasi
        /// and SaranJurusan filled in. Null scores do not stop the enrichment, because the helpers
        /// treat null as zero.
        /// </summary>
        public async Task<List<TempNilaiPsikotestPsd>> GetTempNilaiPsikotestPsd(int jadwalUjianID, CurrentUser currentUser)
        {
            using (IDbConnection Connection = GetOpenConnection())
            
            {
                // The schedule is fetched before the query so that its NamaKelas can be applied to
                // every row. The lookup is scoped to the current member's ID.
                var jadwalUjian = jadwalUjianManager.GetById(jadwalUjianID, currentUser.MemberID);
                // Rows are limited to the current user's MemberID and the given schedule. The
                // nolock hint lets the read proceed without taking shared locks, so uncommitted
                // rows may be returned.
                var sql = @"Select * from TempNilaiPsikotestPsd (nolock) Where MemberID=@MemberID and JadwalUjianId=@jadwalUjianID order by NamaSiswa asc";
                var configurations = new MapperConfiguration(cfg => { cfg.AddProfile<MappingProfileAddon>(); });
                var mapper = configurations.CreateMapper();
                var data = Connection.Query<TempNilaiPsikotestPsd>(sql, new { MemberID = currentUser.MemberID, jadwalUjianID = jadwalUjianID }).ToList();
                                // With no rows, the empty list is returned as is and the
                                // schedule's class name is never read.
                                if (data.Count > 0)
                {
                    foreach (var item in data)
                    { 
                        var kriteria = GetKriteria(item);
                        // Kriteria must be computed first because it is the lookup key.
                        // Rekomendasi is null when that key is not in the chosen table.
                        var rekomendasi = GetRekomendasi(jadwalUjian.NamaKelas, kriteria);
                        var saranJurusan = GetSaranJurusan(item);
                        item.Rekomendasi = rekomendasi;
                        item.SaranJurusan = saranJurusan;
                     }
                }
                

                return data;
            }

             
        }

/// <summary>
/// Sums the three index scores, counting null as 0, and maps the total to a stream. A total of 8 or
/// less gives IPS, above 8 up to 12 gives IPA, and anything above 12 gives an empty string.
/// Example: 3 + 4 + 2 = 9 gives IPA, while 5 + 5 + 3 = 13 gives an empty string.
/// </summary>
private string GetSaranJurusan(TempNilaiPsikotestPsd data)
{
    double kuantitatif = data.IndexKuantitatif ?? 0;
    double verbal = data.IndexVerbal ?? 0;
    double penalaran = data.IndexPenalaran ?? 0;
    string saranJurusan = string.Empty;

    double totalScore = kuantitatif + verbal + penalaran;

    if (totalScore <= 8)
    {
        saranJurusan =  "IPS";
    }
    else if (totalScore <= 12)
    {
        saranJurusan = "IPA";
    }

    return saranJurusan;
}

/// <summary>
/// Weights ten subtest scores into four categories and returns their letters from highest to
/// lowest. The result is always a four-character ordering of v, n, s and p.
/// </summary>
private string GetKriteria(TempNilaiPsikotestPsd data)
{
    double Penalaran = data.Penalaran ?? 0;
    double DayaTangkap = data.DayaTangkap ?? 0;
    double BerfikirLogis = data.BerfikirLogis ?? 0;
    double AbstraksiBahasa = data.AbstraksiBahasa ?? 0;
    double DayaIngat = data.DayaIngat ?? 0;
    double PraktisBerhitung = data.PraktisBerhitung ?? 0;
    double TeoritisBerhitung = data.TeoritisBerhitung ?? 0;
    double Sintesa = data.Sintesa ?? 0;
    double Analisa = data.Analisa ?? 0;
    double DayaBangunRuang = data.DayaBangunRuang ?? 0;

    // Verbal is a plain sum, numerik is scaled by 1.2, spasial by 0.8, and pictoral is three times
    // Penalaran alone. Example: verbal inputs summing to 10 give v = 10, numeric inputs summing to
    // 5 give n of about 6, spatial inputs summing to 15 give s = 12, and Penalaran 5 gives p = 15.
    // The result is psvn.
    double verbal = DayaTangkap + AbstraksiBahasa + DayaIngat;
    double numerik = (BerfikirLogis + TeoritisBerhitung + PraktisBerhitung) * 1.2;
    double spasial = (Analisa + Sintesa + DayaBangunRuang) * 0.8;
    double pictoral = Penalaran * 3;

    List<double> sortedValues = new List<double> { verbal, numerik, spasial, pictoral }.Distinct().ToList();
    sortedValues.Sort((a, b) => b.CompareTo(a));

    Dictionary<double, int> mapping = new Dictionary<double, int>();
    foreach (double value in sortedValues)
    {
        mapping[value] = sortedValues.IndexOf(value) + 1;
    }

    // OrderByDescending is a stable sort, so equal scores keep the insertion order v, n, s, p.
    // With all scores zero the result is vnsp.
    List<KeyValuePair<string, double>> categories = new Dictionary<string, double> 
    {
        { "v", verbal },
        { "n", numerik },
        { "s", spasial },
        { "p", pictoral }
    }.OrderByDescending(x => x.Value).ToList();

    List<string> keys = categories.Select(x => x.Key).ToList();
    string kriteria = string.Join("", keys.Take(4));
    // Each call writes the ranking to standard output.
    Console.WriteLine("Kriteria: " + kriteria);

    return kriteria;  
}


        
        /// <summary>
        /// Chooses a table of recommended majors by class name and returns the HTML fragment stored
        /// under kriteria, which is a bold ordered list of two majors. Returns null when the key is
        /// absent.
        /// </summary>
        private string GetRekomendasi(string kelas, string kriteria)
        {
             // kelas must not be null, because ToLower is called on it directly.
             string kelasLowercase = kelas.ToLower();

            // Membuat kamus jurusan sesuai dengan parameter kelas
            Dictionary<string, string> listJurusan = new Dictionary<string, string>();
            // These are plain substring tests after lowercasing. Any class name containing ipa,
            // 110 or 140 gets the first table, and every other name falls to the second.
            if (kelasLowercase.Contains("ipa") || kelasLowercase.Contains("110")  || kelasLowercase.Contains("140"))
            {
                // Each table holds all 24 orderings of v, n, s and p, so any output of GetKriteria
                // finds an entry.
                listJurusan["npsv"] = "<b><ol><li>Teknik Elektro</li><li>Matematika</li></ol></b>";
                listJurusan["nspv"] = "<b><ol><li>Teknik Mesin</li><li>Statistik</li></ol></b>";
                listJurusan["psnv"] = "<b><ol><li>Teknik Fisika</li><li>Kimia</li></ol></b>";
                listJurusan["pnsv"] = "<b><ol><li>Teknik Informatika</li><li>Matematika</li></ol></b>";
                listJurusan["snpv"] = "<b><ol><li>Teknik Civil</li><li>Teknologi Industri Pertanian</li></ol></b>";
                listJurusan["spvn"] = "<b><ol><li>Teknik Lingkungan</li><li>Biologi</li></ol></b>";
                listJurusan["snvp"] = "<b><ol><li>Teknik Kimia</li><li>Geologi</li></ol></b>";
                listJurusan["spnv"] = "<b><ol><li>Teknik Geodesi</li><li>Teknologi Hasil Hutan</li></ol></b>";
                listJurusan["pnvs"] = "<b><ol><li>Teknik Industri</li><li>Fisika</li></ol></b>";
                listJurusan["npvs"] = "<b><ol><li>Teknik Perminyakan</li><li>Kimia</li></ol></b>";
                listJurusan["vpsn"] = "<b><ol><li>Psikologi</li><li>Biologi</li></ol></b>";
                listJurusan["vspn"] = "<b><ol><li>Teknologi Pertanian</li><li>Geografi</li></ol></b>";
                listJurusan["nvps"] = "<b><ol><li>Statistik</li><li>Teknologi Pertanian</li></ol></b>";
                listJurusan["nvsp"] = "<b><ol><li>Arsitektur</li><li>Fisika</li></ol></b>";
                listJurusan["psvn"] = "<b><ol><li>Farmasi</li><li>Teknologi Pertanian</li></ol></b>";
                listJurusan["nsvp"] = "<b><ol><li>Teknik Perkapalan</li><li>Fisika</li></ol></b>";
                listJurusan["pvsn"] = "<b><ol><li>Pertanian</li><li>Biologi</li></ol></b>";
                listJurusan["pvns"] = "<b><ol><li>Bioteknologi</li><li>Teknologi Industri Pertanian</li></ol></b>";
                listJurusan["svnp"] = "<b><ol><li>Perencanaan Wilayah Kota</li><li>Geografi</li></ol></b>";
                listJurusan["svpn"] = "<b><ol><li>Biologi</li><li>Perikanan</li></ol></b>";
                listJurusan["vnps"] = "<b><ol><li>Teknologi Informasi</li><li>Geologi</li></ol></b>";
                listJurusan["vnsp"] = "<b><ol><li>Aktuaria</li><li>Farmasi</li></ol></b>";
                listJurusan["vpns"] = "<b><ol><li>Psikologi</li><li>Kimia</li></ol></b>";
                listJurusan["vsnp"] = "<b><ol><li>Kesehatan Masyarakat</li><li>Biologi</li></ol></b>";
            }
            else
            {
                // Uses the same 24 keys as the first table, with different majors.
                listJurusan["npsv"] = "<b><ol><li>Akutansi</li><li>Administrasi Perpajakan</li></ol></b>";
                listJurusan["nspv"] = "<b><ol><li>Ekonomi</li><li>Desain Komunikasi Visual</li></ol></b>";
                listJurusan["psnv"] = "<b><ol><li>SBM</li><li>Administrasi Niaga</li></ol></b>";
                listJurusan["pnsv"] = "<b><ol><li>Manajemen</li><li>Administrasi Negara</li></ol></b>";
                listJurusan["snpv"] = "<b><ol><li>Psikologi</li><li>Arkeologi</li></ol></b>";
                listJurusan["spvn"] = "<b><ol><li>Ekonomi Pembangunan</li><li>Sosiologi</li></ol></b>";
                listJurusan["snvp"] = "<b><ol><li>Hukum</li><li>Administrasi Negara</li></ol></b>";
                listJurusan["spnv"] = "<b><ol><li>Arkeologi</li><li>Geografi</li></ol></b>";
                listJurusan["pnvs"] = "<b><ol><li>Psikologi</li><li>Administrasi Negara</li></ol></b>";
                listJurusan["npvs"] = "<b><ol><li>Geografi</li><li>Sosiologi</li></ol></b>";
                listJurusan["vpsn"] = "<b><ol><li>Hubungan Internasional</li><li>Sastra Inggris</li></ol></b>";
                listJurusan["vspn"] = "<b><ol><li>Hukum</li><li>Sejarah</li></ol></b>";
                listJurusan["nvps"] = "<b><ol><li>Manajemen</li><li>Administrasi Niaga</li></ol></b>";
                listJurusan["nvsp"] = "<b><ol><li>Psikologi</li><li>Administrasi Perpajakan</li></ol></b>";
                listJurusan["psvn"] = "<b><ol><li>Psikologi</li><li>Ilmu Politik</li></ol></b>";
                listJurusan["nsvp"] = "<b><ol><li>Akutansi</li><li>Administrasi Fiskal</li></ol></b>";
                listJurusan["pvsn"] = "<b><ol><li>Sejarah</li><li>Ilmu Pemerintahan</li></ol></b>";
                listJurusan["pvns"] = "<b><ol><li>Akutansi</li><li>Administrasi Fiskal</li></ol></b>";
                listJurusan["svnp"] = "<b><ol><li>Ilmu Pemerintahan</li><li>Ilmu Perpustakaan</li></ol></b>";
                listJurusan["svpn"] = "<b><ol><li>Sospol</li><li>Administrasi Ilmu Perpustakaan</li></ol></b>";
                listJurusan["vnps"] = "<b><ol><li>Ilmu Komunikasi</li><li>Sastra Jepang</li></ol></b>";
                listJurusan["vnsp"] = "<b><ol><li>Hukum</li><li>Administrasi Negara</li></ol></b>";
                listJurusan["vpns"] = "<b><ol><li>Ilmu Komunikasi</li><li>Sastra Jepang</li></ol></b>";
                listJurusan["vsnp"] = "<b><ol><li>Hukum</li><li>Administrasi Negara</li></ol></b>";
                
            }

            // Guards the lookup so that an unknown key returns null instead of throwing
            // KeyNotFoundException.
            if (!listJurusan.ContainsKey(kriteria))
            {
                return null;
            }

            return listJurusan[kriteria];
        }
    }
}
