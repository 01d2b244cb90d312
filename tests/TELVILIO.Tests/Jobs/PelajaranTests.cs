/*
 * Runs a subject through creation, lookup by its code, listing by GET, a PUT that renames it and
 * sets NilaiPassing, a read back, and deletion, after which the read gives null data.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J14 manage subjects; PUT and DELETE go by the default route (?id=)
    public class PelajaranTests
    {
        [Fact]
        public void SubjectIsCreatedListedUpdatedAndDeleted()
        {
            var kode = Api.Unique("P");
            Api.Call(HttpMethod.Post, "/api/pelajaran", new { Kode = kode, Nama = "Kimia " + kode, StatusID = 1 });
            int id = (int)Api.Call(HttpMethod.Post, "/api/pelajaran/get", new { PageIndex = 1, PageSize = 5, Keyword = kode })["data"]["records"].Single()["pelajaranID"];
            // The GET list is only one page of 50, so Contains fails if the new code falls beyond
            // it.
            Assert.Contains(Api.Call(HttpMethod.Get, "/api/pelajaran?PageIndex=1&PageSize=50")["data"]["records"], p => (string)p["kode"] == kode);

            Api.Call(HttpMethod.Put, "/api/pelajaran?id=" + id, new { PelajaranID = id, Kode = kode, Nama = "Kimia Ubah", StatusID = 1, NilaiPassing = 3.5 });
            var ubah = Api.Call(HttpMethod.Get, "/api/pelajaran/" + id)["data"];
            Assert.Equal("Kimia Ubah", (string)ubah["nama"]);
            Assert.Equal(3.5, (double)ubah["nilaiPassing"]);

            Api.Call(HttpMethod.Delete, "/api/pelajaran?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/pelajaran/" + id)["data"]);
        }
    }
}
