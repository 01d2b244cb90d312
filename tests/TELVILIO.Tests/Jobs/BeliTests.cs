/*
 * Follows one purchase of a package made by Toko.Paket. A Pembeli buys it for himself and one
 * friend. The order shows at 90000 and Belum Bayar in the cart and in the discussion list. The
 * friend's unique code is refused while the order is unpaid, and cancelling the order empties the
 * cart.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J58 buying a package for oneself and a friend: the order, the cart, my purchases, the friend's code and the cancellation
    public class BeliTests
    {
        [Fact]
        public void TheOrderIsInTheCartUntilItIsCancelled()
        {
            var nama = Api.Unique("Paket Beli ");
            int paketId = Toko.Paket(nama);
            var pembeli = new Pembeli();
            var teman = new Pembeli();
            var emails = new[] { new { Email = teman.UserName, NamaLengkap = teman.Nama } };
            // Emails names the friend by login name. The returned paketProgramBeliID keys the
            // reads and the cancellation below.
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 2, MetodeBayar = 1, Emails = emails }, pembeli.Login)["data"]["paketProgramBeliID"];

            var beli = Api.Call(HttpMethod.Get, "/api/global/paket-program/beli/" + id, null, pembeli.Login)["data"];
            Assert.Equal(new[] { "90000", "Belum Bayar" }, new[] { (string)beli["harga"], (string)beli["statusName"] });
            var keranjang = Api.Call(HttpMethod.Post, "/api/global/keranjang", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(new[] { nama, "Belum Bayar", "1" }, new[] { (string)keranjang["nama"], (string)keranjang["statusName"], (string)keranjang["totalTryout"] });
            Assert.Equal(nama, (string)Api.Call(HttpMethod.Get, "/api/global/pembahasan", null, pembeli.Login)["data"]["records"].Single()["nama"]);

            // The friend's code is read from the buyer's view of the package, and validate-kode,
            // called without a login, refuses it because the status is still unpaid.
            var kode = (string)Api.Call(HttpMethod.Get, "/api/global/paket-program-for-siswa/" + paketId, null, pembeli.Login)["data"]["paketProgramBeli"]["emails"].Single()["kodeUnik"];
            Assert.Equal("Status masih Belum Bayar", (string)Api.Call(HttpMethod.Get, "/api/global/validate-kode/" + kode)["message"]);

            // Cancelling as the buyer removes the order, so the cart listing comes back with no
            // records.
            Api.Call(HttpMethod.Delete, "/api/global/tryoutku/batalkan?id=" + id, null, pembeli.Login);
            Assert.Empty(Api.Call(HttpMethod.Post, "/api/global/keranjang", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"]);
        }
    }
}
