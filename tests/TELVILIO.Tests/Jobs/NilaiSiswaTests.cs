/*
 * Finishes an exam with two answers and checks both score views: the summary percentages the
 * student sees, then the per-student view with the branch average that the administrator sees.
 */
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J43 view the scores of a finished exam: the student sees the summary (ujian/nilai/{id}); the administrator sees a student's with the branch average (ujian/nilai/{id}/{siswaId})
    public class NilaiSiswaTests
    {
        [Fact]
        public void StudentAndAdministratorSeeTheScoresOfTheExam()
        {
            var u = Ujian.Mulai();
            u.Jawab(0, 1);
            u.Jawab(1, 3);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            var saya = Api.Call(HttpMethod.Get, "/api/ujian/nilai/" + u.JadwalUjianID, null, u.Siswa)["data"][0];
            Assert.StartsWith("Paket Ujian ", (string)saya["namaPaket"]);
            // Index 0 answered 1 scores right and index 1 answered 3 scores wrong (PembahasanTests
            // shows these as 0:1:1 and 1:3:0), leaving two of the four questions blank: 1/4 = 25,
            // 1/4 = 25, 2/4 = 50.
            Assert.Equal(new[] { 25.0, 25.0, 50.0 }, new[] { (double)saya["summary"]["persentaseBenar"], (double)saya["summary"]["persentaseSalah"], (double)saya["summary"]["persentaseKosong"] });

            var nilai = Api.Call(HttpMethod.Get, "/api/ujian/nilai/" + u.JadwalUjianID + "/" + (int)saya["siswaID"])["data"][0];
            Assert.Equal("Siswa " + u.Siswa.Split('#')[0], (string)nilai["nama"]);
            Assert.Equal(new[] { 1.0, 1.0 }, new[] { (double)nilai["details"][0]["nilai"], (double)nilai["details"][0]["rerataAngkatan"] });
        }
    }
}
