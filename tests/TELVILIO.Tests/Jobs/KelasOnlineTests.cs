/*
 * Runs one end-to-end scenario against the live API. A package with an online class is created and
 * given to a new buyer, then read back through the buyer's class list, the class summary, the
 * session list, the session material and the participant search. Afterwards a free-only copy of
 * the session is written straight into the database to check how a regular buyer's session list is
 * paged.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J68 my online classes: the owned package with a live session, its progress, its sessions with their material, and its participants
    public class KelasOnlineTests
    {
        [Fact]
        public void TheOwnerSeesTheSessionsAndIsAParticipant()
        {
            var nama = Api.Unique("Paket Kelas ");
            int paketId = Toko.Paket(nama, kelasOnline: true);
            var pembeli = new Pembeli();
            Toko.Milik(pembeli, paketId);

            // The buyer's class list must hold exactly one record, so Single() fails the test if
            // ownership produced none or several; its tryoutKuID keys every later call.
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/kelasonline", new { PageIndex = 1, PageSize = 10 }, pembeli.Login)["data"]["records"].Single()["tryoutKuID"];
            var kelas = Api.Call(HttpMethod.Get, "/api/global/kelasonline/" + id + "?IncSummaryPaket=true", null, pembeli.Login)["data"];
            // With one live session counted as finished, the summary is expected to report 1 of 1
            // sessions and 100 percent.
            Assert.Equal(new[] { nama, "1", "1", "100" }, new[] { (string)kelas["nama"], (string)kelas["totalPertemuan"], (string)kelas["totalPertemuanSelesai"], (string)kelas["kelasOnlinePercentage"] });
            var sesi = Api.Call(HttpMethod.Get, "/api/global/kelasonline/list?TryoutKuID=" + id + "&PageIndex=1&PageSize=10", null, pembeli.Login)["data"]["records"].Single();
            Assert.Equal(new[] { "Live " + nama, "Ringkasan" }, new[] { (string)sesi["judul"], (string)sesi["dataMateri"].Single()["nama"] });
            Assert.Equal("https://materi.example/1", (string)Api.Call(HttpMethod.Get, "/api/global/kelasonline/materi/" + (int)sesi["paketProgramStreamingID"], null, pembeli.Login)["data"].Single()["link"]);

            // No login is passed, so the participant search runs as the default caller and must
            // find the buyer by its username.
            var peserta = Api.Call(HttpMethod.Get, "/api/global/kelasonline/peserta?PageIndex=1&PageSize=10&Keyword=" + pembeli.UserName)["data"]["records"].Single();
            Assert.Equal(new[] { pembeli.Nama, "Live " + nama }, new[] { (string)peserta["nama"], (string)peserta["judul"] });

            // a free-only session ahead of it leaves no gap in the regular buyer's page, and the total counts the whole list
            Pembeli.Global("insert into PaketProgramStreaming (PaketProgramID, JadwalStreamingID, Seq, IniGratis, IniReguler, IniPremium, MemberID) select PaketProgramID, JadwalStreamingID, 0, 1, 0, 0, MemberID from PaketProgramStreaming where PaketProgramID=@id", paketId);
            // Page size 1 makes order matter: the copy has Seq 0, so a single 'Live' row with a
            // total of 1 shows that the free-only row is filtered out before paging.
            var halaman = Api.Call(HttpMethod.Get, "/api/global/kelasonline/list?TryoutKuID=" + id + "&PageIndex=1&PageSize=1", null, pembeli.Login)["data"];
            Assert.Equal(new[] { "Live " + nama, "1" }, new[] { (string)halaman["records"].Single()["judul"], (string)halaman["totalRecords"] });
        }
    }
}
