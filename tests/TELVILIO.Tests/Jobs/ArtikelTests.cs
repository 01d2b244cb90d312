/*
 * Runs one article through create, read, keyword search with paging, update, hiding from another
 * member and deletion. Two articles share a unique word, so a search on that word, in either
 * letter case, finds exactly these two.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J29 news/blog articles (ArtikelManager → ArtikelRepository on MongoDB, here stubs/Mongo)
    public class ArtikelTests
    {
        [Fact]
        public void ArticleIsCreatedReadListedUpdatedAndDeletedAndHiddenFromOtherMembers()
        {
            var kata = Api.Unique("Kata");
            string lama = (string)Api.Call(HttpMethod.Post, "/api/artikel", new { Judul = "Lama " + kata, Isi = "isi", JenisId = 1, StatusId = 1, Penulis = "Budi" })["data"]["id"];
            string id = (string)Api.Call(HttpMethod.Post, "/api/artikel", new { Judul = "Baru " + kata, Isi = "isi", JenisId = 1, StatusId = 1, Penulis = "Budi" })["data"]["id"];
            Assert.Equal("Berita", (string)Api.Call(HttpMethod.Get, "/api/artikel/" + id)["data"]["jenisName"]);

            // With page size 1, page 2 holds the second of the two matches. The test expects the
            // older article there and expects the uppercase keyword to match.
            var halaman = Api.Call(HttpMethod.Get, "/api/artikel?PageIndex=2&PageSize=1&Keyword=" + kata.ToUpper())["data"];
            Assert.Equal(2, (int)halaman["totalRecordsFiltered"]);
            Assert.Equal(lama, (string)halaman["records"].Single()["id"]);

            // The update sets JenisId and StatusId to 2, and the search below expects status 2 to
            // be named Publish.
            Api.Call(HttpMethod.Put, "/api/artikel?id=" + id, new { Judul = "Judul Ubah", Isi = "isi", JenisId = 2, StatusId = 2, Penulis = "Ani", Tags = new[] { kata } });
            var artikel = Api.Call(HttpMethod.Post, "/api/artikel/get", new { PageIndex = 1, PageSize = 1, Keyword = kata.ToLower() })["data"]["records"].Single();
            Assert.Equal(new[] { id, "Judul Ubah", "Publish" }, new[] { (string)artikel["id"], (string)artikel["judul"], (string)artikel["statusName"] });

            // Logged in as the MAX administrator, the list is empty and the read gives null data,
            // so this member's article stays out of MAX's view.
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/artikel?PageIndex=1&PageSize=50&Keyword=" + kata, null, "admin#MAX")["data"]["records"]);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/artikel/" + id, null, "admin#MAX")["data"]);

            Api.Call(HttpMethod.Delete, "/api/artikel?id=" + id);
            Api.Call(HttpMethod.Delete, "/api/artikel?id=" + lama);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/artikel/" + id)["data"]);
            // With both articles deleted, the match count for the word falls to 0.
            Assert.Equal(0, (int)Api.Call(HttpMethod.Get, "/api/artikel?PageIndex=1&PageSize=5&Keyword=" + kata)["data"]["totalRecordsFiltered"]);
        }
    }
}
