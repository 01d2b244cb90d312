/*
 * Takes one mentor through its life. It is created by POST and found by name in the paged list to
 * get its ID. It is renamed by PUT with the ID in the query string and read back. It is then
 * deleted, after which the read returns null data rather than failing.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J56 mentors of the storefront: created, listed, renamed, read and deleted
    public class MentorTests
    {
        [Fact]
        public void AMentorIsCreatedRenamedAndDeleted()
        {
            var nama = Api.Unique("Mentor ");
            Api.Call(HttpMethod.Post, "/api/global/mentor", new { Mentor = new { Nama = nama, Posisi = "Pengajar Matematika", StatusID = 1 } });
            // First throws if the new mentor is not within the first 50 records.
            var mentor = Api.Call(HttpMethod.Post, "/api/global/mentor-get", new { PageIndex = 1, PageSize = 50 })["data"]["records"].First(m => (string)m["nama"] == nama);
            int id = (int)mentor["mentorID"];

            Api.Call(HttpMethod.Put, "/api/global/mentor?id=" + id, new { Nama = nama + " Ubah", Posisi = "Kepala Pengajar" });
            var ubah = Api.Call(HttpMethod.Get, "/api/global/mentor/" + id)["data"];
            Assert.Equal(new[] { nama + " Ubah", "Kepala Pengajar" }, new[] { (string)ubah["nama"], (string)ubah["posisi"] });

            Api.Call(HttpMethod.Delete, "/api/global/mentor?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/global/mentor/" + id)["data"]);
        }
    }
}
