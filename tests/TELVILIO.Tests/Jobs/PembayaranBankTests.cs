/*
 * Buys four packages for one student, each with a different MetodeBayar, and checks what each
 * payment path stores. These are the BNI token and the bill the BNI service received, the BSI
 * token and its bill amount, the Mandiri invoice ID, and the QRIS reference.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J60 pay by bank virtual account or QRIS: BNI VA through the billing gateway, BSI and Mandiri VA bill rows, Mandiri QRIS reference
    public class PembayaranBankTests
    {
        [Fact]
        public void EachMethodStoresItsVirtualAccountBillRowOrQrisReference()
        {
            var pembeli = new Pembeli();

            var bni = Api.Call(HttpMethod.Put, "/api/global/payment/bni-va/" + pembeli.Beli(2), null, pembeli.Login)["data"];
            // The BNI token is 98812345 followed by siswaID padded to eight digits, e.g. siswaID
            // 42 gives 9881234500000042.
            Assert.Equal("98812345" + ((int)bni["siswaID"]).ToString("D8"), (string)bni["tokenTransaction"]);
            Assert.Contains(Pembeli.StandIn(HttpMethod.Get, "/_test/bni"), b => (string)b["trx_id"] == (string)bni["orderTransaction"] && (string)b["customer_name"] == pembeli.Nama);

            int bsiId = pembeli.Beli(3);
            // The BSI token is the purchase ID padded to seven digits, e.g. 315 gives 0000315. The
            // bill row read straight from the database holds 148000.
            Assert.Equal(bsiId.ToString("D7"), (string)Api.Call(HttpMethod.Put, "/api/global/payment/bsi-va/" + bsiId, null, pembeli.Login)["data"]["tokenTransaction"]);
            Assert.Equal(148000, (int)Pembeli.Global("select NominalTagihan from TagihanBayarBsi where PaketProgramBeliID=@id", bsiId));

            int mandiriId = pembeli.Beli(4);
            // The Mandiri token is 89012 plus the purchase ID in nine digits, e.g. 315 gives
            // 89012000000315, and the bill row's IdInvoice holds the same value.
            Assert.Equal("89012" + mandiriId.ToString("D9"), (string)Api.Call(HttpMethod.Put, "/api/global/payment/mandiri-va/" + mandiriId, null, pembeli.Login)["data"]["tokenTransaction"]);
            Assert.Equal("89012" + mandiriId.ToString("D9"), (string)Pembeli.Global("select IdInvoice from TagihanBayarMandiri where PaketProgramBeliID=@id", mandiriId));

            int qrisId = pembeli.Beli(5);
            var qris = Api.Call(HttpMethod.Put, "/api/global/payment/mandiri-qris/" + qrisId, null, pembeli.Login)["data"];
            // The QRIS reference is looked up in the service's list by purchase ID, and it must
            // equal the token the purchase stored.
            Assert.Equal((string)Pembeli.StandIn(HttpMethod.Get, "/_test/qris").Single(q => (int)q["paketProgramBeliID"] == qrisId)["referenceNo"], (string)qris["tokenTransaction"]);
        }
    }
}
