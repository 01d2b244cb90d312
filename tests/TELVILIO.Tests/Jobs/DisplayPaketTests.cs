/*
 * Takes one storefront display package through create, read, keyword search with paging, update,
 * hiding from member MAX and deletion. Two packages share a unique word, so searches on it find
 * exactly these two.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J30 storefront display blocks (DisplayPaketManager → DisplayPaketRepository on MongoDB, here stubs/Mongo)
    public class DisplayPaketTests
    {
        [Fact]
        public void DisplayPackageIsCreatedReadListedUpdatedAndDeletedAndHiddenFromOtherMembers()
        {
            var kata = Api.Unique("Paket");
            string lama = (string)Api.Call(HttpMethod.Post, "/api/display-paket", new { TipeProgramId = 1, JenisId = 1, NamaPaket = "Lama " + kata, HargaDasar = 100000, HargaAkhir = 80000, StatusId = 1 })["data"]["id"];
            string id = (string)Api.Call(HttpMethod.Post, "/api/display-paket", new { TipeProgramId = 1, JenisId = 1, NamaPaket = "Baru " + kata, HargaDasar = 100000, HargaAkhir = 80000, StatusId = 1 })["data"]["id"];
            // TipeProgramId 1 is expected to read back as UTBK. After the update, TipeProgramId 2
            // should read as CASN and StatusId 2 as Publish.
            Assert.Equal("UTBK", (string)Api.Call(HttpMethod.Get, "/api/display-paket/" + id)["data"]["tipeProgramName"]);

            // With page size 1, page 2 holds the second match. The test expects the older package
            // there and expects the uppercase keyword to match.
            var halaman = Api.Call(HttpMethod.Get, "/api/display-paket?PageIndex=2&PageSize=1&Keyword=" + kata.ToUpper())["data"];
            Assert.Equal(2, (int)halaman["totalRecordsFiltered"]);
            Assert.Equal(lama, (string)halaman["records"].Single()["id"]);

            Api.Call(HttpMethod.Put, "/api/display-paket?id=" + id, new { TipeProgramId = 2, JenisId = 2, NamaPaket = "Ubah " + kata, HargaDasar = 90000, HargaAkhir = 70000, StatusId = 2 });
            // The lowercase search on the new name finds only the updated package, whose
            // HargaAkhir is now 70000.
            var paket = Api.Call(HttpMethod.Post, "/api/display-paket/get", new { PageIndex = 1, PageSize = 5, Keyword = "ubah " + kata.ToLower() })["data"]["records"].Single();
            Assert.Equal(new[] { id, "CASN", "Publish", "70000" }, new[] { (string)paket["id"], (string)paket["tipeProgramName"], (string)paket["statusName"], (string)paket["hargaAkhir"] });

            // MAX's administrator neither lists nor reads this package.
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/display-paket?PageIndex=1&PageSize=50&Keyword=" + kata, null, "admin#MAX")["data"]["records"]);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/display-paket/" + id, null, "admin#MAX")["data"]);

            Api.Call(HttpMethod.Delete, "/api/display-paket?id=" + id);
            Api.Call(HttpMethod.Delete, "/api/display-paket?id=" + lama);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/display-paket/" + id)["data"]);
            // With both packages deleted, the match count for the word is 0.
            Assert.Equal(0, (int)Api.Call(HttpMethod.Get, "/api/display-paket?PageIndex=1&PageSize=5&Keyword=" + kata)["data"]["totalRecordsFiltered"]);
        }
    }
}
