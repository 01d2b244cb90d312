/*
 * Creates an academic year, finds it in the sorted list, changes its year text, and deletes it.
 * Unlike the other endpoints, PUT and DELETE here take the id in the path.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J10 manage academic years (all through the default route)
    public class TahunAjarTests
    {
        [Fact]
        public void AcademicYearIsCreatedListedUpdatedAndDeleted()
        {
            var kode = Api.Unique("TA");
            // The unique code is what the list is searched by below.
            Api.Call(HttpMethod.Post, "/api/tahunajar", new { Kode = kode, Tahun = "2030/2031", Semester = 2, StatusID = 1 });
            var daftar = Api.Call(HttpMethod.Get, "/api/tahunajar?PageIndex=1&PageSize=50&SortCol=TahunAjaranID&SortDir=desc")["data"]["records"];
            var tahun = daftar.Single(t => (string)t["kode"] == kode);
            // StatusID 1 is shown as "Active".
            Assert.Equal("Active", (string)tahun["statusName"]);
            int id = (int)tahun["tahunAjaranID"];

            // The id goes in the path and is repeated in the body.
            Api.Call(HttpMethod.Put, "/api/tahunajar/" + id, new { TahunAjaranID = id, Kode = kode, Tahun = "2031/2032", Semester = 1, StatusID = 1 });
            Assert.Equal("2031/2032", (string)Api.Call(HttpMethod.Get, "/api/tahunajar/" + id)["data"]["tahun"]);

            Api.Call(HttpMethod.Delete, "/api/tahunajar/" + id);
            // After the delete, a read of the same id gives null data.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/tahunajar/" + id)["data"]);
        }
    }
}
