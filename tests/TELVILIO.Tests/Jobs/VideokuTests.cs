using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J67 my video courses: the owned package with a video, its videos in order and the material of a video
    public class VideokuTests
    {
        [Fact]
        public void TheOwnerWatchesTheVideosOfThePackageWithTheirMaterial()
        {
            var nama = Api.Unique("Paket Video ");
            int paketId = Toko.Paket(nama, video: true);
            var pembeli = new Pembeli();
            Toko.Milik(pembeli, paketId);

            int id = (int)Api.Call(HttpMethod.Post, "/api/global/videoku", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single()["tryoutKuID"];
            Assert.Equal(nama, (string)Api.Call(HttpMethod.Get, "/api/global/videoku/" + id, null, pembeli.Login)["data"]["nama"]);
            var video = Api.Call(HttpMethod.Get, "/api/global/videoku/list?TryoutKuID=" + id + "&PageIndex=1&PageSize=10", null, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(new[] { "Video 1", "https://video.example/1" }, new[] { (string)video["nama"], (string)video["url"] });
            int videoId = (int)video["paketProgramVideoID"];
            Assert.Equal("Ringkasan", (string)Api.Call(HttpMethod.Get, "/api/global/videoku/list/" + videoId + "?IncSummaryPaket=true", null, pembeli.Login)["data"]["dataMateri"].Single()["nama"]);
            Assert.Equal(videoId, (int)Api.Call(HttpMethod.Get, "/api/global/videoku/seq?id=" + paketId + "&seq=1", null, pembeli.Login)["data"]["paketProgramVideoID"]);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/global/videoku/seq?id=" + paketId + "&seq=1", null, new Pembeli().Login)["data"]);   // not a student who does not own it
            Assert.Equal("https://materi.example/1", (string)Api.Call(HttpMethod.Get, "/api/global/videoku/materi/" + videoId, null, pembeli.Login)["data"].Single()["link"]);

            // a free-only video ahead of it leaves no gap in the regular buyer's page, and the total counts the whole list
            Pembeli.Global("insert into PaketProgramVideo (PaketProgramID, Nama, Url, Seq, IniGratis, IniReguler, IniPremium, MemberID) select PaketProgramID, 'Video 0', Url, 0, 1, 0, 0, MemberID from PaketProgramVideo where PaketProgramID=@id", paketId);
            var halaman = Api.Call(HttpMethod.Get, "/api/global/videoku/list?TryoutKuID=" + id + "&PageIndex=1&PageSize=1", null, pembeli.Login)["data"];
            Assert.Equal(new[] { "Video 1", "1" }, new[] { (string)halaman["records"].Single()["nama"], (string)halaman["totalRecords"] });
        }
    }
}
