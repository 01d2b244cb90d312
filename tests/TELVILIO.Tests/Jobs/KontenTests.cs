/*
 * Holds three create, read, update and delete flows. The video test finds a new video through the
 * filtered list, the query-string list and a student's class view. The testimonial test plants a
 * value under Testimoni:DEMO in Redis before each write and expects the key gone afterwards. The
 * feedback test creates feedback with a student's login and reads, edits and deletes it without
 * one.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J25 learning videos, J31 testimonials (writes clear the Redis list of the member), J32 feedback
    public class KontenTests
    {
        [Fact]
        public void VideoOfAClassReachesItsStudentsAndIsUpdatedAndDeleted()
        {
            var judul = Api.Unique("Video ");
            int pelajaranId = Bahan.Pelajaran();
            Api.Call(HttpMethod.Post, "/api/video", new { PelajaranID = pelajaranId, KelasID = 1, Judul = judul, UrlFile = "https://video.example/1.mp4" });
            // The video for class 1 is found through a kelasSesiID filter of 1 with '==' as
            // operator.
            var sesi = new[] { new { Field = "kelasSesiID", Operator = "==", Value = 1 } };
            int id = (int)Api.Call(HttpMethod.Post, "/api/video/get", new { PageIndex = 1, PageSize = 5, Keyword = judul, Filters = sesi })["data"]["records"].Single()["videoID"];
            // The same video must come back from the GET list driven by query parameters.
            Assert.Equal(id, (int)Api.Call(HttpMethod.Get, "/api/video?PageIndex=1&PageSize=5&Keyword=" + judul)["data"]["records"].Single()["videoID"]);

            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            // The new student from Bahan.Siswa sees the video through its class, shown as 'Umum'.
            var video = Api.Call(HttpMethod.Post, "/api/video/get-by-class", new { PageIndex = 1, PageSize = 5, Keyword = judul, Filters = new object[0] }, siswa)["data"]["records"].Single();
            Assert.Equal(new[] { "Umum", "https://video.example/1.mp4" }, new[] { (string)video["namaKelas"], (string)video["urlFile"] });

            Api.Call(HttpMethod.Put, "/api/video?id=" + id, new { VideoID = id, PelajaranID = pelajaranId, KelasID = 1, Judul = judul + " Ubah" });
            Assert.Equal(judul + " Ubah", (string)Api.Call(HttpMethod.Get, "/api/video/" + id)["data"]["judul"]);
            Api.Call(HttpMethod.Delete, "/api/video?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/video/" + id)["data"]);
        }

        [Fact]
        public void TestimonialWritesClearTheCachedListOfTheMember()
        {
            var nama = Api.Unique("Alumni ");
            // A dummy value makes the key exist, so the EXISTS check below proves the write
            // removed it.
            Bahan.Redis("SET Testimoni:DEMO lama");
            Api.Call(HttpMethod.Post, "/api/testimoni", new { Nama = nama, Jurusan = "Kedokteran", Universitas = "UI", Pesan = "Lulus!", Seq = 1 });
            // Bahan.Redis returns the raw reply; ':0' is Redis's integer reply of zero, meaning
            // the key no longer exists.
            Assert.Equal(":0", Bahan.Redis("EXISTS Testimoni:DEMO"));
            int id = (int)Api.Call(HttpMethod.Post, "/api/Testimoni/get", new { PageIndex = 1, PageSize = 5, Keyword = nama })["data"]["records"].Single()["testimoniID"];

            // Planted again so the update's effect is checked on its own.
            Bahan.Redis("SET Testimoni:DEMO lama");
            // The update body leaves out Jurusan and Seq.
            Api.Call(HttpMethod.Put, "/api/testimoni?id=" + id, new { TestimoniID = id, Nama = nama, Universitas = "ITB", Pesan = "Lulus!" });
            Assert.Equal(":0", Bahan.Redis("EXISTS Testimoni:DEMO"));
            Assert.Equal("ITB", (string)Api.Call(HttpMethod.Get, "/api/Testimoni/" + id)["data"]["universitas"]);
            Api.Call(HttpMethod.Delete, "/api/testimoni?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/Testimoni/" + id)["data"]);
        }

        [Fact]
        public void StudentsFeedbackIsReadAnsweredAndDeletedByTheAdministrator()
        {
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            var subject = Api.Unique("AC ");
            Api.Call(HttpMethod.Post, "/api/kritiksaran", new { SiswaID = siswaId, Subject = subject, Keterangan = "Ruang kelas panas" }, siswa);
            // Found among the newest 20 by its unique subject; more than 20 newer entries would
            // make First throw.
            var kritik = Api.Call(HttpMethod.Get, "/api/kritiksaran?PageIndex=1&PageSize=20&SortCol=KritikSaranID&SortDir=desc")["data"]["records"].First(k => (string)k["subject"] == subject);
            // The expected name is 'Siswa ' followed by the part of the login before '#'.
            Assert.Equal(new[] { "Siswa " + siswa.Split('#')[0], "Umum 1" }, new[] { (string)kritik["namaSiswa"], (string)kritik["namaKelasSesi"] });

            int id = (int)kritik["kritikSaranID"];
            // The edit keeps the subject and replaces only Keterangan.
            Api.Call(HttpMethod.Put, "/api/kritiksaran?id=" + id, new { KritikSaranID = id, SiswaID = siswaId, Subject = subject, Keterangan = "Sudah diperbaiki" });
            Assert.Equal("Sudah diperbaiki", (string)Api.Call(HttpMethod.Get, "/api/kritikSaran/" + id)["data"]["keterangan"]);
            Api.Call(HttpMethod.Delete, "/api/kritiksaran?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/kritikSaran/" + id)["data"]);
        }
    }
}
