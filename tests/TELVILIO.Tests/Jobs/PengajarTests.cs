/*
 * Follows a teacher from creation to deletion. Creating one in branch 1 also makes a login that
 * can get a token, and the list shows the branch name Pusat. A PUT renames the teacher and assigns
 * a new subject. After deletion both the record and the login are gone.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J07 manage teachers: each gets a login user; PUT and DELETE go by the default route (?id=)
    public class PengajarTests
    {
        [Fact]
        public void TeacherGetsALoginIsListedTakesASubjectAndIsDeleted()
        {
            var username = Api.Unique("guru");
            Api.Call(HttpMethod.Post, "/api/pengajar", new { UserName = username, Nama = "Guru " + username, CabangID = 1 });
            var guru = Api.Call(HttpMethod.Post, "/api/pengajar/get", new { PageIndex = 1, PageSize = 5, Keyword = username })["data"]["records"].Single();
            Assert.Equal("Pusat", (string)guru["namaCabang"]);
            // The teacher's login takes the #DEMO member suffix and the same password Pembeli
            // uses, so an OK token response shows the user was created.
            Assert.Equal(HttpStatusCode.OK, Api.Token(username + "#DEMO", "telvilio123").StatusCode);
            int id = (int)guru["pengajarID"];

            var kode = Api.Unique("F");
            Api.Call(HttpMethod.Post, "/api/pelajaran", new { Kode = kode, Nama = "Fisika " + kode, StatusID = 1 });
            int pelajaranId = (int)Api.Call(HttpMethod.Post, "/api/pelajaran/get", new { PageIndex = 1, PageSize = 5, Keyword = kode })["data"]["records"].Single()["pelajaranID"];
            // The subject is created just before this PUT, so its ID is known and the single
            // assigned subject read back can be matched exactly.
            Api.Call(HttpMethod.Put, "/api/pengajar?id=" + id, new { PengajarID = id, UserName = username, Nama = "Guru Ubah", CabangID = 1, StatusID = 1, DataPengajarPelajaran = new[] { new { PelajaranID = pelajaranId } } });
            var ubah = Api.Call(HttpMethod.Get, "/api/pengajar/" + id)["data"];
            Assert.Equal("Guru Ubah", (string)ubah["nama"]);
            Assert.Equal(pelajaranId, (int)ubah["dataPengajarPelajaran"].Single()["pelajaranID"]);

            Api.Call(HttpMethod.Delete, "/api/pengajar?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/pengajar/" + id)["data"]);
            // The same login now gets 400, which is how LoginTests shows rejected credentials
            // coming back.
            Assert.Equal(HttpStatusCode.BadRequest, Api.Token(username + "#DEMO", "telvilio123").StatusCode);
        }
    }
}
