/*
 * Manages an exam package with one subject section. The package is created with the section
 * inline, counted in the keyword-filtered list and refused to a student. One section's duration is
 * changed on its own, then the whole package is replaced with a new name and section. Finally it
 * is deleted, so the filtered list comes back empty.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J21 exam packages and their subject sections; PUT and DELETE go by the default route (?id=); the list is for A/C/CSI/IT only
    public class PaketTests
    {
        [Fact]
        public void PackageAndItsSectionsAreCreatedListedUpdatedAndDeleted()
        {
            var nama = Api.Unique("Paket Kelola ");
            int pelajaran = Bahan.Pelajaran();
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = nama, DataPaketPelajaran = new[] { new { PelajaranID = pelajaran, Durasi = 30, TipeSkor = 1 } } })["data"];
            int id = (int)paket["paketID"], bagian = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"];
            Assert.Equal(1, (int)Api.Call(HttpMethod.Post, "/api/paket/get", new { PageIndex = 1, PageSize = 5, Keyword = nama })["data"]["records"].Single()["jumlahPelajaran"]);
            // A student token gets no HTTP error here: the response body itself is the string
            // "Unauthorized", so the test casts the whole result.
            Assert.Equal("Unauthorized", (string)Api.Call(HttpMethod.Post, "/api/paket/get", new { PageIndex = 1, PageSize = 5 }, Bahan.Siswa(out _)));

            Api.Call(HttpMethod.Put, "/api/paketpelajaran?id=" + bagian, new { PaketPelajaranID = bagian, PaketID = id, PelajaranID = pelajaran, Durasi = 90, TipeSkor = 1 });
            Assert.Equal(90, (int)Api.Call(HttpMethod.Get, "/api/paketpelajaran/" + bagian)["data"]["durasi"]);

            Api.Call(HttpMethod.Put, "/api/paket?id=" + id, new { PaketID = id, Nama = nama + " Baru", DataPaketPelajaran = new[] { new { PaketID = id, PelajaranID = pelajaran, Durasi = 20, TipeSkor = 1 } } });
            paket = Api.Call(HttpMethod.Get, "/api/paket/" + id)["data"];
            Assert.Equal(nama + " Baru", (string)paket["nama"]);
            // After the package PUT only the 20-minute section remains. The section sent without
            // an ID in DataPaketPelajaran replaces the earlier one, which had 90 minutes, rather
            // than being added beside it.
            Assert.Equal(new[] { 20 }, paket["dataPaketPelajaran"].Select(p => (int)p["durasi"]));

            Api.Call(HttpMethod.Delete, "/api/paket?id=" + id);
            Assert.Empty(Api.Call(HttpMethod.Post, "/api/paket/get", new { PageIndex = 1, PageSize = 5, Keyword = nama })["data"]["records"]);
        }
    }
}
