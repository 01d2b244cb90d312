/*
 * Checks the practice view as a student sees it: an administrator creates a root tag, the new
 * student finds it by name in the practice list, then a child tag tied to a new exam schedule is
 * added. The folder's detail must then show exactly that one child, with its schedule and no
 * attendance yet.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J54 practice sets by tag: a root tag is a practice folder, its tags point at exam schedules
    public class LatihanTests
    {
        [Fact]
        public void TheStudentSeesTheFolderAndTheExamOfItsTag()
        {
            var folder = Api.Unique("Latihan ");
            Api.Call(HttpMethod.Post, "/api/global/tag", new { Tag = new { Kode = "LAT", Nama = folder, IsLastTag = false } });
            var pembeli = new Pembeli();
            var latihan = Api.Call(HttpMethod.Post, "/api/global/latihan", new { PageIndex = 1, PageSize = 50 }, pembeli.Login)["data"]["records"];
            // The folder's ID is read from the student's own list, and First throws if the new
            // root tag is not among the first 50 records.
            int folderId = (int)latihan.First(t => (string)t["nama"] == folder)["tagID"];

            int jadwalUjianId = Bahan.JadwalUjian("Ujian " + folder);
            Api.Call(HttpMethod.Post, "/api/global/tag", new { Tag = new { Kode = "SOAL", Nama = "Bab 1", ParentTagID = folderId, IsLastTag = true, JadwalUjianID = jadwalUjianId } });
            var isi = Api.Call(HttpMethod.Get, "/api/global/latihan/" + folderId, null, pembeli.Login)["data"];
            Assert.Equal(folder, (string)isi["nama"]);
            var bab = isi["children"].Single();
            Assert.Equal("Bab 1", (string)bab["nama"]);
            Assert.Equal(jadwalUjianId, (int)bab["jadwalUjian"]["jadwalUjianID"]);
            Assert.Null(bab["absensi"]);
        }
    }
}
