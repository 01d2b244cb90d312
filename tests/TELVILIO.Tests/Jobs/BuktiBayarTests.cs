using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J62 manual payment: the buyer uploads the transfer proof, the member is told on Telegram, the administrator approves
    // the purchase from its list and the buyer owns the try-out
    public class BuktiBayarTests
    {
        [Fact]
        public void TheApprovedProofGivesTheBuyerTheTryout()
        {
            var nama = Api.Unique("Paket Transfer ");
            int paketId = Toko.Paket(nama);
            var pembeli = new Pembeli();
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = 1 }, pembeli.Login)["data"]["paketProgramBeliID"];
            Api.Call(HttpMethod.Post, "/api/global/paket-program/bukti", new { PaketProgramBeliID = id, AtasNama = "Budi Transfer", UrlImage1 = "https://bukti.example/1.jpg" }, pembeli.Login);
            // the controller sends the Telegram message without waiting for it
            bool terkirim = false;
            for (int i = 0; i < 50 && !terkirim; i++)
            {
                terkirim = Pembeli.StandIn(HttpMethod.Get, "/_test/messages?channel=telegram&to=DEMO").Any(m => ((string)m["message"]).StartsWith("Pembelian : " + nama));
                if (!terkirim) System.Threading.Thread.Sleep(100);
            }
            Assert.True(terkirim);

            var filter = new[] { new { Field = "NamaSiswa", Operator = "=", Value = pembeli.Nama } };
            var daftar = Api.Call(HttpMethod.Post, "/api/global/pembelian-paket", new { PageIndex = 1, PageSize = 10, Filters = filter })["data"]["records"].Single();
            Assert.Equal(new[] { nama, "Sedang Diperiksa" }, new[] { (string)daftar["namaPaket"], (string)daftar["statusName"] });
            var rinci = Api.Call(HttpMethod.Get, "/api/global/pembelian-paket/" + id)["data"];
            Assert.Equal("Budi Transfer", (string)rinci["atasNama"]);
            Assert.Equal("https://bukti.example/1.jpg", (string)rinci["urlImages"].Single());

            Api.Call(HttpMethod.Put, "/api/global/pembelian-paket", new { PaketProgramBeliID = id, StatusID = 3 });
            var tryoutku = Api.Call(HttpMethod.Post, "/api/global/tryoutku", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(new[] { nama, "3" }, new[] { (string)tryoutku["nama"], (string)tryoutku["statusID"] });
        }
    }
}
