/*
 * Creates a student twice under one username: the first call, with an invalid KelasSesiID, must
 * fail with status 547, and the second call must then succeed.
 */
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J08 manage students: the login user and the student are written inside one TransactionScope
    public class SiswaTests
    {
        [Fact]
        public void AFailedCreateLeavesNoUserBehindAndTheStudentIsFoundByUsername()
        {
            var username = Api.Unique("sw");
            var gagal = Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = username, Nama = "Siswa Gagal", CabangID = 1, KelasSesiID = 999999, ProgramID = 1 });
            Assert.Equal(547, (int)gagal["statusCode"]);

            // Had the failed call left its login user behind, this second create with the same
            // username would not return 200.
            var berhasil = Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = username, Nama = "Siswa Uji", CabangID = 1, KelasSesiID = 1, ProgramID = 1 });
            Assert.Equal(200, (int)berhasil["statusCode"]);
            Assert.Equal("Siswa Uji", (string)Api.Call(HttpMethod.Get, "/api/siswa/username/" + username)["data"]["nama"]);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/siswa/username/" + username, null, Bahan.Siswa(out _))["data"]);   // a student sees only itself
        }
    }
}
