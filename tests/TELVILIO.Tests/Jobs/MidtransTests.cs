/*
 * Follows one purchase paid through Midtrans Snap. The purchase's stored token must match the
 * token the service at Pembeli.StandInUrl issued for its order ID. A status poll must report
 * pending with statusID 1. Posting the paid notification that this service returns to the webhook
 * must turn the cart to status 3 with atasNama "midtrans".
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J59 pay via Midtrans Snap: the Snap token, the status poll, the webhook (stand-in answers pending until the test marks it paid)
    public class MidtransTests
    {
        [Fact]
        public void SnapTokenIsStoredThePollIsPendingAndTheWebhookMarksThePurchasePaid()
        {
            var pembeli = new Pembeli();
            // Beli prices the package at 150000 regular, which is why the Snap request's
            // gross_amount must be 150000.
            int id = pembeli.Beli(0);

            var beli = Api.Call(HttpMethod.Get, "/api/global/v2/paket-program/beli/" + id, null, pembeli.Login)["data"];
            string orderId = (string)beli["orderTransaction"];
            var snap = Pembeli.StandIn(HttpMethod.Get, "/_test/midtrans")["transactions"].Single(t => (string)t["order_id"] == orderId);
            Assert.Equal((string)snap["token"], (string)beli["tokenTransaction"]);
            Assert.Equal(150000, (int)snap["request"]["transaction_details"]["gross_amount"]);

            var poll = Api.Call(HttpMethod.Post, "/api/global/midtrans/sync-status/" + id, null, pembeli.Login)["data"];
            Assert.Equal((string)snap["token"], (string)poll["tokenTransaction"]);
            Assert.Equal("pending", (string)poll["midtransResponse"]["transaction_status"]);
            Assert.Equal(1, (int)poll["statusID"]);

            var notifikasi = Pembeli.StandIn(HttpMethod.Post, "/_test/midtrans/" + orderId + "/paid");
            // The notification JSON from the service is posted as the raw body with no token, and
            // the webhook must still answer 200.
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Post, "/api/global/midtrans/status", notifikasi.ToString()).StatusCode);
            var keranjang = pembeli.Keranjang(id);
            Assert.Equal(3, (int)keranjang["statusID"]);
            Assert.Equal("midtrans", (string)keranjang["atasNama"]);
        }
    }
}
