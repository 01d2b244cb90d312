using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J49 psychotest PSD: only member 35's administrator may generate (SPGeneratePsikotestPsd); its rows are read back on GlobalConnection (report/psd/pskiotest).
    // The exam is one of member DEMO's (the rows carry the attempt's member), so no test data lands on member PSD.
    public class PsikotestTests
    {
        [Fact]
        public void GeneratedScoresAreReportedPerStudent()
        {
            var u = Ujian.Mulai();
            var bagian = Api.Call(HttpMethod.Get, "/api/paket/" + u.PaketID)["data"]["dataPaketPelajaran"][0];
            // The exam's subject is renamed IQ so its score appears in the report's iq column.
            Api.Call(HttpMethod.Put, "/api/pelajaran?id=" + (int)bagian["pelajaranID"], new { PelajaranID = (int)bagian["pelajaranID"], Kode = (string)bagian["kodePelajaran"], Nama = "IQ", StatusID = 1 });
            u.Jawab(0, 1);
            u.Jawab(1, 2);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            // As the default DEMO administrator the generator refuses with this message.
            Assert.Equal("Hanya untuk member psd", (string)Api.Call(HttpMethod.Post, "/api/global/generate-psikotest-psd/" + u.JadwalUjianID)["message"]);
            // Run again as the PSD administrator, the generator is allowed.
            Api.Call(HttpMethod.Post, "/api/global/generate-psikotest-psd/" + u.JadwalUjianID, null, "admin#PSD");

            var hasil = Api.Call(HttpMethod.Get, "/api/report/psd/pskiotest/" + u.JadwalUjianID)["data"].Single();
            // The row is keyed by the login name without the #member part.
            Assert.Equal(new[] { u.Siswa.Split('#')[0], "2" }, new[] { (string)hasil["username"], (string)hasil["iq"] });
            Assert.False(string.IsNullOrEmpty((string)hasil["saranJurusan"]));
        }
    }
}
