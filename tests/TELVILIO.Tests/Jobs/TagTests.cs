/*
 * Creates a parent tag and a child tag under it, and reads the child through the paged POST list
 * and the mapping list. It then changes the child's code and deletes it. The child is created
 * second so that the newest-first page of one row returns it.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J55 tags and their mapping (Dapper and SimpleCRUD on GlobalConnection, procedure SP_TagMapping)
    public class TagTests
    {
        [Fact]
        public void TagsAreCreatedPagedMappedUpdatedAndDeleted()
        {
            var induk = Api.Unique("Induk ");
            Api.Call(HttpMethod.Post, "/api/global/tag", new { Tag = new { Kode = "IND", Nama = induk, IsLastTag = false } });
            var daftar = Api.Call(HttpMethod.Get, "/api/global/tag?PageIndex=1&PageSize=50&SortCol=TagID&SortDir=desc")["data"]["records"];
            // First is used because the name is unique; a page of 50 newest tags holds the new
            // one.
            int indukId = (int)daftar.First(t => (string)t["nama"] == induk)["tagID"];

            var anak = Api.Unique("Anak ");
            Api.Call(HttpMethod.Post, "/api/global/tag", new { Tag = new { Kode = "ANK", Nama = anak, ParentTagID = indukId, IsLastTag = true } });
            // Sorting by descending id with page size 1 returns only the newest tag, which is the
            // child, as long as no other tag is created in between.
            var halaman = Api.Call(HttpMethod.Post, "/api/global/tag-post", new { PageIndex = 1, PageSize = 1, SortCol = "TagID", SortDir = "desc" })["data"];
            var tag = halaman["records"].Single();
            Assert.Equal(anak, (string)tag["nama"]);
            Assert.Equal(induk, (string)tag["parentTagNama"]);
            int anakId = (int)tag["tagID"];

            var isi = Api.Call(HttpMethod.Get, "/api/global/tag-mapping-isi")["data"]["records"];
            // The mapping joins the parent's name and the child's name with " > ".
            Assert.Equal(induk + " > " + anak, (string)isi.First(t => (int)t["tagID"] == anakId)["mapping"]);

            // The body carries no TagID; the tag is named only by the query string.
            Api.Call(HttpMethod.Put, "/api/global/tag?id=" + anakId, new { Tag = new { Kode = "ANK2", Nama = anak + " Ubah", ParentTagID = indukId, IsLastTag = true } });
            Assert.Equal("ANK2", (string)Api.Call(HttpMethod.Get, "/api/global/tag/" + anakId)["data"]["kode"]);

            Api.Call(HttpMethod.Delete, "/api/global/tag?id=" + anakId);
            // After the delete, a read of the same id gives null data.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/global/tag/" + anakId)["data"]);
        }
    }
}
