using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J69 results per subject of a finished exam, from the scores in the main database (the UTBK kinds read TempNilaiUjianUTBK, which nothing fills):
    // g/hasil/paket counts blanks as wrong, the first attempt (g/hasil/nilai-pertama) keeps them apart; g/hasil/paket-bumn weighs a non-AKHLAK subject as TKD (40%)
    public class HasilTests
    {
        [Fact]
        public void TheFinishedExamShowsWhatEachSubjectEarned()
        {
            var u = Ujian.Mulai();
            u.Jawab(0, 1);
            u.Jawab(1, 3);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            var paket = Api.Call(HttpMethod.Post, "/api/global/hasil/paket?jadwalUjianID=" + u.JadwalUjianID, new { PageIndex = 1, PageSize = 10 }, u.Siswa)["data"]["records"].Single();
            Assert.Equal("4:1:3:2:1:25", string.Join(":", new[] { "jumlahSoal", "benar", "salah", "kosong", "nilaiAkhir", "persentaseBenar" }.Select(k => (double)paket[k])));
            var pertama = Api.Call(HttpMethod.Post, "/api/global/hasil/nilai-pertama?jadwalUjianID=" + u.JadwalUjianID, new { PageIndex = 1, PageSize = 10 }, u.Siswa)["data"]["records"].Single();
            Assert.Equal(new[] { 1, 1, 2 }, new[] { (int)pertama["benar"], (int)pertama["salah"], (int)pertama["kosong"] });
            var bumn = Api.Call(HttpMethod.Post, "/api/global/hasil/paket-bumn", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa)["data"];
            Assert.Equal(new[] { 25.0, 10.0 }, new[] { (double)bumn["nilaiTKD"], (double)bumn["nilaiTotal"] });
            Assert.False((bool)bumn["isLolos"]);
            var lain = Bahan.Siswa(out _);
            foreach (var jenis in new[] { "paket-bumn", "paket-bumn-inggris" })   // not another student's attempt
                Assert.Empty(Api.Call(HttpMethod.Post, "/api/global/hasil/" + jenis, new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, lain)["data"]["detail"]);
        }
    }
}
