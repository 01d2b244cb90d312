/*
 * Follows a manual transfer from purchase to ownership. The buyer posts the payer name and a proof
 * URL. The test then polls the /_test/messages log until a Telegram message for the package
 * reaches DEMO. The administrator finds the purchase as Sedang Diperiksa by the buyer's name,
 * reads its proof and sets StatusID 3, after which the buyer's tryoutku lists it with status 3.
 * The second half repeats purchase and proof on the Obsato storefront with a new package and
 * student, and checks that MAX's administrator lists and reads that purchase.
 */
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
            // Up to 50 tries, 100 ms apart, so roughly five seconds, waiting for a message that
            // starts with Pembelian : and the package name.
            for (int i = 0; i < 50 && !terkirim; i++)
            {
                terkirim = Pembeli.StandIn(HttpMethod.Get, "/_test/messages?channel=telegram&to=DEMO").Any(m => ((string)m["message"]).StartsWith("Pembelian : " + nama));
                if (!terkirim) System.Threading.Thread.Sleep(100);
            }
            Assert.True(terkirim);

            // The buyer's name is unique, so this filter narrows the list to this one purchase.
            var filter = new[] { new { Field = "NamaSiswa", Operator = "=", Value = pembeli.Nama } };
            var daftar = Api.Call(HttpMethod.Post, "/api/global/pembelian-paket", new { PageIndex = 1, PageSize = 10, Filters = filter })["data"]["records"].Single();
            Assert.Equal(new[] { nama, "Sedang Diperiksa" }, new[] { (string)daftar["namaPaket"], (string)daftar["statusName"] });
            var rinci = Api.Call(HttpMethod.Get, "/api/global/pembelian-paket/" + id)["data"];
            Assert.Equal("Budi Transfer", (string)rinci["atasNama"]);
            Assert.Equal("https://bukti.example/1.jpg", (string)rinci["urlImages"].Single());

            // Setting StatusID 3 is what moves the purchase into the buyer's tryoutku, where
            // status 3 is expected.
            Api.Call(HttpMethod.Put, "/api/global/pembelian-paket", new { PaketProgramBeliID = id, StatusID = 3 });
            var tryoutku = Api.Call(HttpMethod.Post, "/api/global/tryoutku", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(new[] { nama, "3" }, new[] { (string)tryoutku["nama"], (string)tryoutku["statusID"] });

            // the Obsato storefront (member MAX) lists and shows the purchases of its own database, which has no MemberID
            const string max = "admin#MAX";
            var kode = Api.Unique("ob");
            Api.Call(HttpMethod.Post, "/api/obsato/paket-program", new { Nama = "Paket " + kode, Tipe = 1, StatusID = 1, PaketReguler = true, HargaReguler = 50000 }, max);
            int paketObsato = (int)Api.Call(HttpMethod.Post, "/api/obsato/master-paket-program", new { PageIndex = 1, PageSize = 1, Keyword = "Paket " + kode }, max)["data"]["records"].Single()["paketProgramID"];
            // MAX's administrator makes the student in branch 2, class session 2 and program 2,
            // and the student logs in before its login name is used below.
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = kode, Nama = "Siswa " + kode, CabangID = 2, KelasSesiID = 2, ProgramID = 2 }, max);
            Api.Login(kode + "#MAX", "telvilio123");
            int beli = (int)Api.Call(HttpMethod.Post, "/api/obsato/paket-program/beli", new { PaketProgramID = paketObsato, Jenis = 2, MetodeBayar = 1 }, kode + "#MAX")["data"]["paketProgramBeliID"];
            Api.Call(HttpMethod.Post, "/api/obsato/paket-program/bukti", new { PaketProgramBeliID = beli, AtasNama = "Ani Transfer", UrlImage1 = "https://bukti.example/2.jpg" }, kode + "#MAX");
            // The filter is reused with the Obsato student's name, so MAX's purchase list returns
            // only this purchase.
            filter = new[] { new { Field = "NamaSiswa", Operator = "=", Value = "Siswa " + kode } };
            Assert.Equal("Paket " + kode, (string)Api.Call(HttpMethod.Post, "/api/obsato/pembelian-paket", new { PageIndex = 1, PageSize = 10, Filters = filter }, max)["data"]["records"].Single()["namaPaket"]);
            Assert.Equal("Ani Transfer", (string)Api.Call(HttpMethod.Get, "/api/obsato/pembelian-paket/" + beli, null, max)["data"]["atasNama"]);
        }
    }
}
