/*
 * Creates a subject with a unique code, adds a syllabus chapter for it, and finds the chapter in
 * the sorted list, where it shows its subject code and class name. It then changes the chapter's
 * description and deletes it. The subject is created first because the chapter refers to it by id.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J15 manage the syllabus of a subject and class level; PUT and DELETE go by the default route (?id=)
    public class SilabusTests
    {
        [Fact]
        public void SyllabusIsCreatedWithItsSubjectListedUpdatedAndDeleted()
        {
            var kode = Api.Unique("B");
            // The unique code lets the keyword search below return only this subject.
            Api.Call(HttpMethod.Post, "/api/pelajaran", new { Kode = kode, Nama = "Biologi", StatusID = 1 });
            int pelajaranId = (int)Api.Call(HttpMethod.Post, "/api/pelajaran/get", new { PageIndex = 1, PageSize = 5, Keyword = kode })["data"]["records"].Single()["pelajaranID"];

            var nama = Api.Unique("Bab Sel ");
            Api.Call(HttpMethod.Post, "/api/silabus", new { PelajaranID = pelajaranId, KelasID = 1, Nama = nama, Keterangan = "Bab 1" });
            // Sorting by descending id puts recent rows first, so the new chapter falls within the
            // 50 rows read.
            var daftar = Api.Call(HttpMethod.Get, "/api/silabus?PageIndex=1&PageSize=50&SortCol=SilabusID&SortDir=desc")["data"]["records"];
            var silabus = daftar.Single(s => (string)s["nama"] == nama);
            Assert.Equal(kode, (string)silabus["kodePelajaran"]);
            // KelasID 1 is listed with the class name "Umum".
            Assert.Equal("Umum", (string)silabus["namaKelas"]);
            int id = (int)silabus["silabusID"];

            // The full row is sent again, and only Keterangan changes.
            Api.Call(HttpMethod.Put, "/api/silabus?id=" + id, new { SilabusID = id, PelajaranID = pelajaranId, KelasID = 1, Nama = nama, Keterangan = "Bab 2" });
            Assert.Equal("Bab 2", (string)Api.Call(HttpMethod.Get, "/api/silabus/" + id)["data"]["keterangan"]);

            Api.Call(HttpMethod.Delete, "/api/silabus?id=" + id);
            // After the delete, a read of the same id gives null data.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/silabus/" + id)["data"]);
        }
    }
}
