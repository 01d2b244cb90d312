/*
 * Follows a passing goal from creation to use. A university with one faculty and major is created
 * and looked up for its ids, a new buyer gets a package, and its try-out and try-out detail ids
 * are read. The buyer then picks the major through the Global endpoint and through the Obsato
 * endpoint. Each choice is checked against an update attempted by a different student, and a last
 * read confirms that the choice also appears as the buyer's own user goal.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J66 passing goals: the student picks a university and major for a try-out; it becomes the goal of the try-out and of the student (Global and Obsato)
    public class PassingTests
    {
        [Fact]
        public void TheChosenMajorIsTheGoalOfTheTryoutAndOfTheStudent()
        {
            var univ = Api.Unique("Univ Tujuan ");
            Api.Call(HttpMethod.Post, "/api/passinggrade", new { NamaUniversitas = univ, Type = 1, Kota = "Depok", StatusID = 1, DataPassingDetail = new[] { new { Fakultas = "FK", Jurusan = "Kedokteran", PassingGrade = 70.0 } } });
            // The keyword is the new university's name, so Single() expects exactly this one
            // match; its passingID then filters the detail list below.
            int passingId = (int)Api.Call(HttpMethod.Post, "/api/passinggrade/get", new { PageIndex = 1, PageSize = 5, Keyword = univ })["data"]["records"].Single()["passingID"];
            var detail = new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "PassingID", Operator = "=", Value = passingId } } };
            int jurusanId = (int)Api.Call(HttpMethod.Post, "/api/passinggrade/detail", detail)["data"]["records"].Single()["passingDetailID"];
            var pembeli = new Pembeli();
            Toko.Milik(pembeli, Toko.Paket(Api.Unique("Paket Passing ")));
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/tryoutku", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single()["tryoutKuID"];
            int detailId = (int)Api.Call(HttpMethod.Get, "/api/global/tryoutku/paket?TryoutKuID=" + id, null, pembeli.Login)["data"]["records"].Single()["paketProgramDetailID"];

            // Smptn1 and SmptnJurusan1 fill the first choice slot with the new university and its
            // only major.
            Api.Call(HttpMethod.Post, "/api/global/tryoutku/passing-multiple", new { TryoutKuID = id, PaketProgramDetailID = detailId, Smptn1 = passingId, SmptnJurusan1 = jurusanId }, pembeli.Login);
            var tujuan = Api.Call(HttpMethod.Get, "/api/global/tryoutku/passing/bytryoutkuid/" + id, null, pembeli.Login)["data"].Single();
            Assert.Equal(new[] { univ, "Kedokteran" }, new[] { (string)tujuan["namaUniversitas"], (string)tujuan["jurusan"] });
            var lain = new Pembeli().Login;   // another student changes no one's goal
            // The other student's PUT tries to point the record at ids 1 and 1; the next read must
            // still name the chosen university.
            Api.Call(HttpMethod.Put, "/api/global/tryoutku/passing?id=" + (int)tujuan["tryoutKuPassingID"], new { PassingID = 1, PassingDetailID = 1 }, lain);
            Assert.Equal(univ, (string)Api.Call(HttpMethod.Get, "/api/global/tryoutku/passing/" + (int)tujuan["tryoutKuPassingID"], null, pembeli.Login)["data"]["smptn1Name"]);
            Api.Call(HttpMethod.Post, "/api/obsato/tryoutku/passing", new { TryoutKuID = id, PaketProgramDetailID = detailId, PassingID = passingId, PassingDetailID = jurusanId }, pembeli.Login);
            // The test reads no id back from the Obsato POST, so it takes the newest passing row
            // for this university straight from the Obsato database.
            int obsatoId = (int)Pembeli.Global("select max(TryoutKuPassingID) from TELVILIO_ADDON_OBSATO.dbo.TryoutKuPassing where PassingID=@id", passingId);
            Api.Call(HttpMethod.Put, "/api/obsato/tryoutku/passing?id=" + obsatoId, new { PassingID = 1, PassingDetailID = 1 }, lain);
            Assert.Equal("Kedokteran", (string)Api.Call(HttpMethod.Get, "/api/obsato/tryoutku/passing/" + obsatoId, null, pembeli.Login)["data"]["jurusan"]);
            var saya = Api.Call(HttpMethod.Get, "/api/user/passing", null, pembeli.Login)["data"];
            // smptn1Name and smptnJurusan1Name on the user show that the try-out choice also
            // became the student's own goal.
            Assert.Equal(new[] { univ, "Kedokteran" }, new[] { (string)saya["smptn1Name"], (string)saya["smptnJurusan1Name"] });
        }
    }
}
