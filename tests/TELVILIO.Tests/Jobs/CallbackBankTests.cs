/*
 * Runs one bank callback per case. A Pembeli buys with the given payment method and asks the
 * payment endpoint for a transaction. The bank's callback is then posted, and the cart row is
 * expected at status 3 with the bank's name as payer.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J61 bank payment callbacks (BNI/BSI/Mandiri VA, Mandiri QRIS) mark the purchase paid with its proof row
    public class CallbackBankTests
    {
        [Theory]
        [InlineData(2, "bni-va", "/api/global/bni-va/status", "bni")]
        [InlineData(3, "bsi-va", "/api/global/bsi-va/status", "bsi")]
        [InlineData(4, "mandiri-va", "/api/global/flagging/mandiri-va", "mandiri")]
        [InlineData(5, "mandiri-qris", "/api/global/payment/mandiri-qris/completed", "Mandiri Qris")]
        public void TheCallbackMarksThePurchasePaid(int metodeBayar, string bayar, string callback, string atasNama)
        {
            var pembeli = new Pembeli();
            int id = pembeli.Beli(metodeBayar);
            var beli = Api.Call(HttpMethod.Put, "/api/global/payment/" + bayar + "/" + id, null, pembeli.Login)["data"];
            // For QRIS (method 5), the body comes from the test endpoint that marks the token
            // paid. The other banks get a JSON body holding the order_id from the payment step.
            var body = metodeBayar == 5
                ? Pembeli.StandIn(HttpMethod.Post, "/_test/qris/" + (string)beli["tokenTransaction"] + "/paid").ToString()
                : "{\"order_id\":\"" + (string)beli["orderTransaction"] + "\"}";

            // The callback is sent without the buyer's login.
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Post, callback, body).StatusCode);
            var keranjang = pembeli.Keranjang(id);
            Assert.Equal(3, (int)keranjang["statusID"]);
            Assert.Equal(atasNama, (string)keranjang["atasNama"]);
        }
    }
}
