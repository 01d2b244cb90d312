/*
 * Creates a class session with a random number of 2 or more, puts a new student in it, and creates
 * a package. It then injects the package into the session and checks the student's try-out list.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J64 granting a package to every student of a class session ("inject")
    public class InjectTests
    {
        [Fact]
        public void TheStudentsOfTheSessionOwnTheInjectedPackage()
        {
            var kode = Api.Unique("KS");
            Api.Call(HttpMethod.Post, "/api/kelassesi", new { Kode = kode, Nama = "Sesi " + kode, CabangID = 1, ProgramID = 1, KelasID = 1, TahunAjaranID = 1, Nomor = new Random().Next(2, int.MaxValue), Kapasitas = 30, StatusID = 1 });
            var filter = new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "Kode", Operator = "=", Value = kode } } };
            // The session's id is read back by filtering on its unique code, because the create
            // response is not used.
            int sesiId = (int)Api.Call(HttpMethod.Post, "/api/kelasSesi/get", filter)["data"]["records"].Single()["kelasSesiID"];
            var username = Api.Unique("inj");
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = username, Nama = "Siswa " + username, CabangID = 1, KelasSesiID = sesiId, ProgramID = 1 });
            Api.Login(username + "#DEMO", "telvilio123");
            var nama = Api.Unique("Paket Inject ");
            int paketId = Toko.Paket(nama);

            // The message counts one row, matching the one student in the new session.
            Assert.Equal("Success inject 1 data.", (string)Api.Call(HttpMethod.Post, "/api/global/inject-paket-program", new { KelasSesiID = sesiId, PaketProgramID = paketId, Jenis = 2 })["message"]);
            var milik = Api.Call(HttpMethod.Post, "/api/global/tryoutku", new { PageIndex = 1, PageSize = 10 }, username + "#DEMO")["data"]["records"].Single();
            // The price comes back as text.
            Assert.Equal(new[] { nama, "100000" }, new[] { (string)milik["nama"], (string)milik["harga"] });
        }
    }
}
