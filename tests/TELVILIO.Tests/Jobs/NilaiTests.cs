using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J42 compute scores: SpGenerateNilaiCentral counts the answers saved in Kantong; the administrator grades an essay answer,
    // found in the result report, and the student reads the mark back
    public class NilaiTests
    {
        [Fact]
        public void ScoresAreComputedFromTheSavedAnswersAndTheEssayIsGraded()
        {
            var u = Ujian.Mulai(esai: true);
            u.Jawab(0, 1);
            u.Jawab(1, 1);
            u.JawabEsai(4, "Karena dua tambah dua");
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            // Run without the student login after the student finishes. The counts below come from
            // this step.
            Api.Call(HttpMethod.Post, "/api/ujian/generate/nilai", new { u.JadwalUjianID });
            var nilai = u.Nilai();
            // Keys run 1,2,3,1, so question 0 is right and question 1 wrong. Questions 2 and 3 are
            // blank. The ungraded essay counts with the wrong ones: 1 right, 2 wrong, 2 blank of
            // 5.
            Assert.Equal(new[] { 1, 2, 2, 5 }, new[] { (int)nilai["benar"], (int)nilai["salah"], (int)nilai["kosong"], (int)nilai["jumlahSoal"] });
            Assert.Equal(1.0, (double)nilai["nilai"]);

            var esai = Api.Call(HttpMethod.Get, "/api/report/hasil-ujian/detail/" + u.JadwalUjianID)["data"].Single()["detailJawaban"].Single(d => (int)d["soalID"] == u.Soal[4]);
            Assert.Equal("Karena dua tambah dua", (string)esai["jawabanEsai"]);
            Api.Call(HttpMethod.Put, "/api/ujian/penilaian/esai?id=" + esai["kantongID"], new { Nilai = 1 });
            // Entries read index:answer:mark; the essay reads 4:0:1 after grading with Nilai 1.
            Assert.Equal(new[] { "0:1:1", "1:1:0", "4:0:1" }, u.Jawaban());
        }
    }
}
