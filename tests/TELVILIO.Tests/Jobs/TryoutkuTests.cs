using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J65 my try-outs: the owned package in the list and the cached list, its detail, its try-outs (not started yet) and no results yet
    public class TryoutkuTests
    {
        [Fact]
        public void TheOwnedPackageShowsItsTryoutNotStartedYet()
        {
            var nama = Api.Unique("Paket Tryoutku ");
            int paketId = Toko.Paket(nama);
            var pembeli = new Pembeli();
            Toko.Milik(pembeli, paketId);

            int id = (int)Api.Call(HttpMethod.Post, "/api/global/tryoutku", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single()["tryoutKuID"];
            var cache = Api.Call(HttpMethod.Post, "/api/global/tryoutku/cache", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(new[] { id, 1 }, new[] { (int)cache["tryoutKuID"], (int)cache["totalTryout"] });
            Assert.Equal(nama, (string)Api.Call(HttpMethod.Get, "/api/global/tryoutku/" + id, null, pembeli.Login)["data"]["nama"]);

            var tryout = Api.Call(HttpMethod.Get, "/api/global/tryoutku/paket?TryoutKuID=" + id, null, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(new[] { "Ujian " + nama, "0" }, new[] { (string)tryout["namaPaket"], (string)tryout["jadwalUjianAbsensiID"] });
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/global/tryoutku/paket-pembahasan?TryoutKuID=" + id, null, pembeli.Login)["data"]["records"]);
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/global/tryoutku/hasil-paket?TryoutKuID=" + id, null, pembeli.Login)["data"]["records"]);
        }
    }
}
