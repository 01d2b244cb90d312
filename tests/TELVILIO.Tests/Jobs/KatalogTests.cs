/*
 * Puts a freshly named package on sale and looks it up by name as a new buyer, in the student
 * catalogue, the visitor catalogue and the detail view with its summary. The visitor catalogue is
 * posted with no login. After Toko.Milik the package drops out of the buyer's catalogue, and its
 * detail shows the purchase with statusID 3.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J53 the package catalogue as a student and as a visitor: a package on sale is shown with its summary until the student owns it
    public class KatalogTests
    {
        [Fact]
        public void AStudentAndAVisitorSeeThePackageOnSaleAndTheOwnerNoLonger()
        {
            var nama = Api.Unique("Paket Katalog ");
            int id = Toko.Paket(nama);
            var pembeli = new Pembeli();

            var katalog = Api.Call(HttpMethod.Get, "/api/global/paket-program?PageIndex=1&PageSize=10&Keyword=" + nama, null, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(90000, (int)katalog["hargaReguler"]);
            // Sent without a login, so the raw response is parsed by hand.
            var pengunjung = Api.Send(HttpMethod.Post, "/api/global/paket-program-for-siswa", new { PageIndex = 1, PageSize = 10, Keyword = nama });
            Assert.Equal(id, (int)JToken.Parse(pengunjung.Content.ReadAsStringAsync().Result)["data"]["records"].Single()["paketProgramID"]);
            var rinci = Api.Call(HttpMethod.Get, "/api/global/paket-program-for-siswa/" + id + "?IncSummaryPaket=true", null, pembeli.Login)["data"];
            Assert.Equal("Modul", (string)rinci["dataMateri"].Single()["nama"]);
            // Before the purchase the detail carries no purchase record.
            Assert.Null(rinci["paketProgramBeli"]);

            Toko.Milik(pembeli, id);
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/global/paket-program?PageIndex=1&PageSize=10&Keyword=" + nama, null, pembeli.Login)["data"]["records"]);
            Assert.Equal(3, (int)Api.Call(HttpMethod.Get, "/api/global/paket-program-for-siswa/" + id, null, pembeli.Login)["data"]["paketProgramBeli"]["statusID"]);
        }
    }
}
