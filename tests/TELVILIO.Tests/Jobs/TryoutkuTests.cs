/*
 * Drives the try-out endpoints end to end through Api.Call. A package is made and owned by a
 * buyer, and the owned list, its cache, the detail and the try-out list are read before any
 * attempt exists. Two passing goals are then registered through Passing, two owners sit the same
 * schedule with different answers, and Hasil reads back each owner's scored result: per-goal ranks
 * count both owners, each owner sees only its own result, and a reset removes it. The second test
 * repeats the scoring check on the obsato storefront with a freshly created student.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J65 my try-outs: the owned package in the list and the cached list, its detail, its try-outs (not started yet) and no results yet;
    // once scored at ujian/selesai, each owner's result (TempTryoutKuHasilPaket, to its owner only) against the passing goals chosen for the try-out,
    // with the rank among those who chose the same goal (JadwalUjianPassing), until the attempt is reset; the same on the Obsato storefront
    public class TryoutkuTests
    {
        /// <summary>
        /// Returns only the records array of hasil-paket for the given storefront path segment, so
        /// callers can assert Empty before scoring and Single after it.
        /// </summary>
        static JToken Hasil(string storefront, int tryoutKuId, string login)
        {
            return Api.Call(HttpMethod.Get, "/api/" + storefront + "/tryoutku/hasil-paket?TryoutKuID=" + tryoutKuId, null, login)["data"]["records"];
        }

        /// <summary>
        /// Creates a university with one major and reads both ids back. The post response is not
        /// used, so the ids are found by searching on the university name, and Single throws unless
        /// that name matches exactly one passing record and one detail row.
        /// </summary>
        static int Passing(string univ, string jurusan, double passingGrade, out int jurusanId)
        {
            Api.Call(HttpMethod.Post, "/api/passinggrade", new { NamaUniversitas = univ, Type = 1, Kota = "Bandung", StatusID = 1, DataPassingDetail = new[] { new { Fakultas = "FMIPA", Jurusan = jurusan, PassingGrade = passingGrade } } });
            int passingId = (int)Api.Call(HttpMethod.Post, "/api/passinggrade/get", new { PageIndex = 1, PageSize = 5, Keyword = univ })["data"]["records"].Single()["passingID"];
            jurusanId = (int)Api.Call(HttpMethod.Post, "/api/passinggrade/detail", new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "PassingID", Operator = "=", Value = passingId } } })["data"]["records"].Single()["passingDetailID"];
            return passingId;
        }

        [Fact]
        public void TheOwnedPackageShowsItsTryoutAndThenTheScoredResults()
        {
            var nama = Api.Unique("Paket Tryoutku ");
            int paketId = Toko.Paket(nama);
            var pembeli = new Pembeli();
            Toko.Milik(pembeli, paketId);

            // Single requires the fresh buyer to own exactly one try-out, the one just granted.
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/tryoutku", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single()["tryoutKuID"];
            var cache = Api.Call(HttpMethod.Post, "/api/global/tryoutku/cache", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single();
            // The cached list must point at the same try-out id and count one try-out in the
            // package.
            Assert.Equal(new[] { id, 1 }, new[] { (int)cache["tryoutKuID"], (int)cache["totalTryout"] });
            Assert.Equal(nama, (string)Api.Call(HttpMethod.Get, "/api/global/tryoutku/" + id, null, pembeli.Login)["data"]["nama"]);

            var tryout = Api.Call(HttpMethod.Get, "/api/global/tryoutku/paket?TryoutKuID=" + id, null, pembeli.Login)["data"]["records"].Single();
            // The exam name is the package name prefixed with "Ujian ", and the absence id is "0"
            // because no attempt exists yet.
            Assert.Equal(new[] { "Ujian " + nama, "0" }, new[] { (string)tryout["namaPaket"], (string)tryout["jadwalUjianAbsensiID"] });
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/global/tryoutku/paket-pembahasan?TryoutKuID=" + id, null, pembeli.Login)["data"]["records"]);
            Assert.Empty(Hasil("global", id, pembeli.Login));

            var univ = Api.Unique("Univ Hasil ");
            int jurusanId, jurusanId2;
            // Grades of 0.5 and 2 fall on either side of the buyer's expected score of 1, so the
            // same score is checked against one goal it clears and one it does not.
            int passingId = Passing(univ, "Matematika", 0.5, out jurusanId), passingId2 = Passing(univ + " 2", "Fisika", 2, out jurusanId2);
            var teman = new Pembeli();
            Toko.Milik(teman, paketId);
            int temanId = (int)Api.Call(HttpMethod.Post, "/api/global/tryoutku", new { PageIndex = 1, PageSize = 10 }, teman.Login)["data"]["records"].Single()["tryoutKuID"];
            int jadwalUjianId = Toko.Jadwal(nama), absenTeman = 0;
            // The buyer picks both goals through the list endpoint and the friend picks only the
            // first through passing-multiple. The first goal therefore has two choosers and the
            // second has one, as the totals below expect.
            Api.Call(HttpMethod.Post, "/api/global/tryoutku/passing", new { TryoutKuID = id, PaketProgramDetailID = (int)tryout["paketProgramDetailID"], PassingSelections = new[] { new { PassingID = passingId, PassingDetailID = jurusanId }, new { PassingID = passingId2, PassingDetailID = jurusanId2 } } }, pembeli.Login);
            Api.Call(HttpMethod.Post, "/api/global/tryoutku/passing-multiple", new { TryoutKuID = temanId, PaketProgramDetailID = (int)tryout["paketProgramDetailID"], Smptn1 = passingId, SmptnJurusan1 = jurusanId }, teman.Login);
            // The buyer answers 2 and the friend 1, giving the expected scores of 1 and 0.
            // absenTeman keeps only the last iteration's id, which is the friend's attempt that is
            // reset at the end.
            foreach (var (login, jawaban) in new[] { (pembeli.Login, 2), (teman.Login, 1) })
            {
                absenTeman = Toko.Kerjakan(login, jadwalUjianId, jawaban);
            }
            var hasil = Hasil("global", id, pembeli.Login).Single();
            // rankingFromPaket 1 puts the buyer's score of 1 above the friend's 0, and
            // nilaiPassing2 carries the second goal's grade of 2.
            Assert.Equal(new[] { "1", "Lulus", univ, "Matematika", "1", univ + " 2", "Fisika", "2" }, new[] { (string)hasil["nilai"], (string)hasil["hasilStatus"], (string)hasil["namaUniversitas"], (string)hasil["jurusan"], (string)hasil["rankingFromPaket"], (string)hasil["namaUniversitas2"], (string)hasil["jurusan2"], (string)hasil["nilaiPassing2"] });
            // per chosen goal: score, passing grade, university, major, rank and how many chose it
            Assert.Equal(new[] { "1:0.5:" + univ + ":Matematika:1:2", "1:2:" + univ + " 2:Fisika:1:1" },
                hasil["detailPassing"].Select(p => string.Join(":", new[] { "nilai", "nilaiPassing", "namaUniversitas", "jurusan", "ranking", "total" }.Select(k => (string)p[k]))).OrderBy(p => p));
            Assert.Empty(Hasil("global", id, teman.Login));   // another student's try-out shows nothing
            // The friend scores 0, so it is second of two both overall and on the one goal it
            // chose.
            hasil = Hasil("global", temanId, teman.Login).Single();
            Assert.Equal(new[] { "0", "Tidak Lulus", "2", "2:2" }, new[] { (string)hasil["nilai"], (string)hasil["hasilStatus"], (string)hasil["rankingFromPaket"], (string)hasil["detailPassing"].Single()["ranking"] + ":" + (string)hasil["detailPassing"].Single()["total"] });

            // Resetting by the friend's absence id removes its scored result, and its list returns
            // to empty.
            Api.Call(HttpMethod.Post, "/api/global/reset-pengerjaan-by-absen/" + absenTeman);
            Assert.Empty(Hasil("global", temanId, teman.Login));
        }

        [Fact]
        public void TheObsatoTryoutShowsTheScoredResult()
        {
            int jadwalUjianId;
            // The schedule id comes back through the out parameter and is needed later for
            // Kerjakan.
            int paketId = Toko.PaketObsato(Api.Unique("Paket Obsato "), out jadwalUjianId);
            var username = Api.Unique("ob");
            // The student is created with the admin login and then signed in before it makes its
            // first call.
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = username, Nama = "Siswa " + username, CabangID = 2, KelasSesiID = 2, ProgramID = 2 }, "admin#MAX");
            Api.Login(username + "#MAX", "telvilio123");
            int id = Toko.MilikObsato(username + "#MAX", paketId);
            Assert.Empty(Hasil("obsato", id, username + "#MAX"));

            int absenId = Toko.Kerjakan(username + "#MAX", jadwalUjianId, 2);
            var hasil = Hasil("obsato", id, username + "#MAX").Single();
            // The result ties back to the same absence id that Kerjakan returned, and with a
            // single taker the participant count is 1.
            Assert.Equal(new[] { absenId, 1, 1 }, new[] { (int)hasil["jadwalUjianAbsensiID"], (int)hasil["nilai"], (int)hasil["pesertaFromPaket"] });
        }
    }
}
