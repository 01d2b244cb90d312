/*
 * Checks branch management through the API. One branch goes through create, keyword search, read,
 * update and delete. Three branches sharing a unique prefix are sorted by name and paged, and a
 * repeated name is refused.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J06 manage branches (EF through the SQL Server stand-in)
    public class CabangTests
    {
        [Fact]
        public void BranchIsCreatedListedReadUpdatedAndDeleted()
        {
            var nama = Api.Unique("Cabang Uji ");
            // The body carries its own statusCode. The search below expects the new branch to have
            // a generated userName starting with C.
            Assert.Equal(200, (int)Api.Call(HttpMethod.Post, "/api/cabang", new { Nama = nama, Kota = "Bandung", Alamat = "Jl. Asia Afrika", Telepon = "022" })["statusCode"]);

            var list = Api.Call(HttpMethod.Post, "/api/cabang/get", new { PageIndex = 1, PageSize = 5, Keyword = nama.ToLower(), SortCol = "Nama", SortDir = "desc" })["data"];
            var cabang = list["records"].Single();
            Assert.StartsWith("C", (string)cabang["userName"]);
            int id = (int)cabang["cabangID"];

            Assert.Equal(nama, (string)Api.Call(HttpMethod.Get, "/api/cabang/" + id)["data"]["nama"]);
            Api.Call(HttpMethod.Put, "/api/cabang/" + id, new { CabangID = id, Nama = nama + " Baru", Kota = "Bogor" });
            Assert.Equal("Bogor", (string)Api.Call(HttpMethod.Get, "/api/cabang/" + id)["data"]["kota"]);

            Api.Call(HttpMethod.Delete, "/api/cabang/" + id);
            // After deletion the read still answers, but with null data.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/cabang/" + id)["data"]);
        }

        [Fact]
        public void BranchesAreSortedAndPagedAndATakenNameAnswersTheDuplicateMessage()
        {
            var prefix = Api.Unique("Urut ");
            foreach (var huruf in new[] { "B", "A", "C" })
            {
                Api.Call(HttpMethod.Post, "/api/cabang", new { Nama = prefix + huruf, Kota = "Depok" });
            }
            // The branches are created in the order B, A, C. Sorted ascending with two per page,
            // page 2 holds only C, which shows that sorting happens before paging.
            var page = Api.Call(HttpMethod.Post, "/api/cabang/get", new { PageIndex = 2, PageSize = 2, Keyword = prefix, SortCol = "Nama", SortDir = "asc" })["data"];
            Assert.Equal(new[] { prefix + "C" }, page["records"].Select(r => (string)r["nama"]).ToArray());

            var duplicate = Api.Call(HttpMethod.Post, "/api/cabang", new { Nama = prefix + "A", Kota = "Depok" });
            // A taken name answers statusCode 500 in the body, with Nama Already Exist as the
            // message.
            Assert.Equal(500, (int)duplicate["statusCode"]);
            Assert.Equal("Nama Already Exist", (string)duplicate["message"]);
        }
    }
}
