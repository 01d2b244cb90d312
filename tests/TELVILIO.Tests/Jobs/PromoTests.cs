/*
 * Creates a 10% promo code, attaches it to a new package, and checks both the code lookup and the
 * checkout price. It then caps the discount with Maksimal and deletes the promo. The buyer's calls
 * run under the buyer's own login, and the administrator's calls use the default login.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J57 promo codes: made for a package, checked and applied at checkout (a wrong code is not found, a percentage stops at Maksimal), then deleted
    public class PromoTests
    {
        [Fact]
        public void ThePromoCodeLowersThePriceOfItsPackageAtCheckout()
        {
            int paketId = Toko.Paket(Api.Unique("Paket Promo "));
            var kode = Api.Unique("HEMAT").ToUpper();
            // The promo is created without any package; the PUT below attaches one through
            // PromoDetails.
            Api.Call(HttpMethod.Post, "/api/global/promo", new { Promo = new { Kode = kode, Jenis = 1, Persentase = 10, StatusID = 1, Keterangan = "Diskon 10%" } });
            var promo = Api.Call(HttpMethod.Post, "/api/global/promo-post", new { PageIndex = 1, PageSize = 5, Kode = kode })["data"]["records"].Single();
            int id = (int)promo["promoID"];
            Api.Call(HttpMethod.Put, "/api/global/promo", new { Promo = new { PromoID = id, Kode = kode, Jenis = 1, Persentase = 10, StatusID = 1 }, PromoDetails = new[] { new { PaketProgramID = paketId } } });
            Assert.Equal(paketId, (int)Api.Call(HttpMethod.Get, "/api/global/promo/" + id)["data"]["promoDetails"].Single()["paketProgramID"]);

            var pembeli = new Pembeli();
            // An unknown code makes the lookup return null data.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/global/promo/kode?kode=SALAH" + kode + "&id=" + paketId + "&jenis=2&hargaPaketSebelumnya=0", null, pembeli.Login)["data"]);
            // Api.Send returns the raw response, so the error message of the failed purchase can
            // be read from its body.
            var salah = Api.Send(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = 1, PromoKode = "SALAH" + kode }, Api.Login(pembeli.Login));
            Assert.Equal("Kode Promo tidak ditemukan!", (string)Newtonsoft.Json.Linq.JObject.Parse(salah.Content.ReadAsStringAsync().Result)["message"]);
            var cek = Api.Call(HttpMethod.Get, "/api/global/promo/kode?kode=" + kode + "&id=" + paketId + "&jenis=2&hargaPaketSebelumnya=0", null, pembeli.Login)["data"];
            // The package from Toko.Paket sells at 90000. Ten percent gives a discount of 9000 and
            // a final price of 81000.
            Assert.Equal(new[] { 9000.0, 81000.0 }, new[] { (double)cek["potongan"], (double)cek["hargaAkhir"] });
            var beli = Api.Call(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = 1, PromoKode = kode }, pembeli.Login)["data"];
            // The purchase stores the same three numbers as the lookup: the original price, the
            // discount and the price paid.
            Assert.Equal(new[] { 90000, 9000, 81000 }, new[] { (int)beli["hargaAwal"], (int)beli["potongan"], (int)beli["harga"] });

            // The whole promo is sent again, now with Maksimal 5000 and the same package detail.
            Api.Call(HttpMethod.Put, "/api/global/promo", new { Promo = new { PromoID = id, Kode = kode, Jenis = 1, Persentase = 10, Maksimal = 5000, StatusID = 1 }, PromoDetails = new[] { new { PaketProgramID = paketId } } });
            cek = Api.Call(HttpMethod.Get, "/api/global/promo/kode?kode=" + kode + "&id=" + paketId + "&jenis=2&hargaPaketSebelumnya=0", null, pembeli.Login)["data"];
            // Ten percent would be 9000, but the cap lowers the discount to 5000, so the price
            // becomes 90000 - 5000 = 85000.
            Assert.Equal(new[] { 5000.0, 85000.0 }, new[] { (double)cek["potongan"], (double)cek["hargaAkhir"] });   // at most Maksimal

            Api.Call(HttpMethod.Delete, "/api/global/promo?id=" + id);
            // After the delete, the list filtered by the code is empty.
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/global/promo?PageIndex=1&PageSize=5&Kode=" + kode)["data"]["records"]);
        }
    }
}
