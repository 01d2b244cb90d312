/*
 * Exercises program packages through the API in two scenarios. One reads an Obsato package as
 * admin#MAX, renames it with a PUT under the default login and expects the next read to return the
 * new name rather than the earlier result. The other builds a package with a try-out, a video and
 * an online class, checks each part of the package as read back, and then deletes it.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J52 sellable program packages: created, listed, filled with a try-out, a video and an online class, read and deleted; an edited Obsato package leaves the cache
    public class PaketProgramTests
    {
        [Fact]
        public void AnObsatoPackageIsReadAfreshAfterAnEdit()
        {
            int jadwalUjianId;
            var nama = Api.Unique("Paket Obsato ");
            int id = Toko.PaketObsato(nama, out jadwalUjianId);
            Assert.Equal(nama, (string)Api.Call(HttpMethod.Get, "/api/obsato/paket-program-for-siswa/" + id, null, "admin#MAX")["data"]["nama"]);   // now cached

            var baru = Api.Unique("Paket Baru ");   // edited by an administrator of another member
            // Every child list is sent empty, so only header fields such as Nama change; no user
            // is passed, so the PUT runs under the default login.
            Api.Call(HttpMethod.Put, "/api/obsato/paket-program", new { PaketProgramID = id, Nama = baru, Tipe = 1, StatusID = 1, PaketReguler = true, HargaReguler = 50000,
                DataPaketProgramDetail = new object[0], DataPaketProgramVideo = new object[0], DataPaketProgramStreaming = new object[0], DataBundling = new object[0], DataMateri = new object[0] });
            Assert.Equal(baru, (string)Api.Call(HttpMethod.Get, "/api/obsato/paket-program-for-siswa/" + id, null, "admin#MAX")["data"]["nama"]);
        }

        [Fact]
        public void ThePackageIsFilledWithItsContentReadAndDeleted()
        {
            var nama = Api.Unique("Paket Lengkap ");
            int id = Toko.Paket(nama, video: true, kelasOnline: true);

            var paket = Api.Call(HttpMethod.Get, "/api/global/paket-program/" + id)["data"];
            // The three flags come from one GET and are compared together, so a failure shows
            // which of try-out, video or online class is missing.
            Assert.Equal(new[] { true, true, true }, new[] { (bool)paket["adaTryout"], (bool)paket["adaVideo"], (bool)paket["adaKelasOnline"] });
            Assert.Equal("Ujian " + nama, (string)paket["dataPaketProgramDetail"].Single()["paketNama"]);
            // The try-out detail in this package has no tag mapping, so tagMapping must come back
            // null.
            Assert.Null((string)paket["dataPaketProgramDetail"].Single()["tagMapping"]);
            Assert.Equal("Ringkasan", (string)paket["dataPaketProgramVideo"].Single()["dataMateri"].Single()["nama"]);
            Assert.Equal("Live " + nama, (string)paket["dataPaketProgramStreaming"].Single()["judul"]);
            Assert.Equal("Modul", (string)paket["dataMateri"].Single()["nama"]);

            Api.Call(HttpMethod.Delete, "/api/global/paket-program?id=" + id);
            // After the delete, the same GET is expected to return a null data field instead of
            // the package.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/global/paket-program/" + id)["data"]);
        }
    }
}
