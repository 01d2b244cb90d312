using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J42 compute scores: SpGenerateNilaiCentral counts the answers saved in the Kantong database
    public class NilaiTests
    {
        [Fact]
        public void ScoresAreComputedFromTheSavedAnswers()
        {
            var u = Ujian.Mulai();
            u.Jawab(0, 1);
            u.Jawab(1, 2);
            u.Jawab(2, 1);

            Api.Call(HttpMethod.Post, "/api/ujian/generate/nilai", new { u.JadwalUjianID });
            var nilai = u.Nilai();
            Assert.Equal(new[] { 2, 1, 1, 4 }, new[] { (int)nilai["benar"], (int)nilai["salah"], (int)nilai["kosong"], (int)nilai["jumlahSoal"] });
            Assert.Equal(2.0, (double)nilai["nilai"]);
        }
    }
}
