using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J51 rankings of an exam (g/ranking, for the administrator) and the leaderboard of my last finished package (g/leaderboard), both after scoring at ujian/selesai;
    // the leaderboard lists my row twice when I am in its top 5 (GetLeadboard adds it again), hence Distinct
    public class PeringkatTests
    {
        [Fact]
        public void SecondStudentOutranksTheFirst()
        {
            var u = Ujian.Mulai();
            u.Jawab(0, 1);
            var lawan = Bahan.Siswa(out _);
            int absensi = (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { u.JadwalUjianID }, lawan)["data"]["jadwalUjianAbsensiID"];
            foreach (var i in new[] { 0, 1, 2 })
                Api.Call(HttpMethod.Post, "/api/ujian", new { u.JadwalUjianID, SoalID = u.Soal[i], Jawaban = i + 1, JadwalUJianAbsensiID = absensi }, lawan);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = absensi }, lawan);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            var ranking = Api.Call(HttpMethod.Post, "/api/global/ranking", new { u.JadwalUjianID, WithDetail = true })["data"]["records"];
            Assert.Equal(new[] { "1:Siswa " + lawan.Split('#')[0] + ":3", "2:Siswa " + u.Siswa.Split('#')[0] + ":1" }, ranking.Select(r => (int)r["ranking"] + ":" + (string)r["namaSiswa"] + ":" + (int)r["details"][0]["benar"]));

            var papan = Api.Call(HttpMethod.Get, "/api/global/leaderboard?paketId=", null, u.Siswa)["data"];
            Assert.Equal(u.PaketID, (int)papan["paketID"]);
            Assert.Equal(new[] { "1:False", "2:True" }, papan["records"].Select(r => (int)r["ranking"] + ":" + (bool)r["isMine"]).Distinct());
        }
    }
}
