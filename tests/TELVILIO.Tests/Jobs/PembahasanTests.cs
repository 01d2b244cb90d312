/*
 * Finishes an exam with two answers and checks both review views: the key list the student sees,
 * and the administrator's reading of that student's answers by user ID.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J41 review a finished exam: the questions with their keys (ujian/pembahasan), and the student's answers as the administrator reads them (ujian/jawaban with UserID)
    public class PembahasanTests
    {
        [Fact]
        public void FinishedExamShowsTheKeysAndTheStudentsAnswers()
        {
            var u = Ujian.Mulai();
            u.Jawab(0, 1);
            u.Jawab(1, 3);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            var soal = Api.Call(HttpMethod.Get, "/api/ujian/pembahasan/" + u.JadwalUjianID, null, u.Siswa)["data"]["ujianPelajaran"][0]["dataSoal"];
            // Keys are compared in soalID order, so the assertion does not depend on the order the
            // API returns questions in.
            Assert.Equal(new[] { 1, 2, 3, 1 }, soal.OrderBy(s => (int)s["soalID"]).Select(s => (int)s["jawabanBenar"]));

            int userId = (int)Api.Call(HttpMethod.Get, "/api/siswa/username/" + u.Siswa.Split('#')[0])["data"]["userID"];
            var jawaban = Api.Call(HttpMethod.Post, "/api/ujian/jawaban", new { u.JadwalUjianID, u.PaketID, UserID = userId })["data"][0]["dataSoal"];
            // Each answer becomes "index:answer:score", where index is the question's position in
            // u.Soal. Only the two answered questions appear: index 0 with answer 1 scores 1, and
            // index 1 with answer 3 scores 0.
            Assert.Equal(new[] { "0:1:1", "1:3:0" }, jawaban.Select(s => System.Array.IndexOf(u.Soal, (int)s["soalID"]) + ":" + (string)s["jawaban"] + ":" + (int)s["nilai"]).OrderBy(s => s));
        }
    }
}
