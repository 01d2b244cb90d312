/*
 * Builds a whole exam through the API and drives it as a student. Ujian.Mulai creates a package
 * with one subject, posts four multiple-choice questions (plus an essay when asked), schedules it
 * five minutes in the past, creates a student, starts the attempt and keeps the ids. The instance
 * methods then load, answer, read back and score that attempt, all as the same student. The test
 * answers one question correctly, finishes the attempt, and checks its status and the counts of
 * right and empty answers.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    /// <summary>An exam of four multiple-choice questions (keys 1, 2, 3, 1), and when asked a fifth, an essay, for class session 1, started by a new student.</summary>
    public class Ujian
    {
        /// <summary>
        /// Filled in by Mulai; every instance method relies on these ids and on Siswa being the
        /// login that started the attempt.
        /// </summary>
        public int JadwalUjianID, AbsensiID, PaketID;
        public string Siswa;
        /// <summary>
        /// Question ids in ascending order. Jawab takes an index into this array, and Jawaban maps
        /// ids back to these indexes.
        /// </summary>
        public int[] Soal;

        /// <summary>
        /// jenis is passed to the schedule unchanged; esai adds a fifth question, an essay.
        /// </summary>
        public static Ujian Mulai(int jenis = 1, bool esai = false)
        {
            var nama = Api.Unique("Paket Ujian ");
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = nama, DataPaketPelajaran = new[] { new { PelajaranID = Bahan.Pelajaran(), Durasi = 60, TipeSkor = 1 } } })["data"];
            int paketPelajaranId = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"];
            // Select's index i gives each question a distinct text, and each element of the array
            // sets that question's correct choice.
            Api.Call(HttpMethod.Post, "/api/soal/bulk", new[] { 1, 2, 3, 1 }.Select((kunci, i) => new { PaketPelajaranID = paketPelajaranId, Jenis = 1, TipeSkor = 1, Pertanyaan = "Soal " + i, Pilihan1 = "a", Pilihan2 = "b", Pilihan3 = "c", Jawaban = kunci }));
            if (esai)
                Api.Call(HttpMethod.Post, "/api/soal/bulk", new[] { new { PaketPelajaranID = paketPelajaranId, Jenis = 3, TipeSkor = 1, Pertanyaan = "Jelaskan" } });
            // Dating the schedule five minutes back means it is already under way when the attempt
            // starts a few calls later.
            Api.Call(HttpMethod.Post, "/api/jadwalujian", new { CabangID = 1, KelasSesiID = 1, PaketID = (int)paket["paketID"], PengajarID = Bahan.Pengajar(), Sesi = 1, Durasi = 120, Tanggal = System.DateTime.UtcNow.AddMinutes(-5), Jenis = jenis, JenisWaktu = 1 });
            var u = new Ujian { Siswa = Bahan.Siswa(out _), PaketID = (int)paket["paketID"] };
            // The schedule post returns nothing that is used here, so the schedule id is found by
            // the unique package name.
            u.JadwalUjianID = (int)Api.Call(HttpMethod.Post, "/api/jadwalUjian/get", new { PageIndex = 1, PageSize = 5, Keyword = nama, Filters = new object[0] })["data"]["records"].Single()["jadwalUjianID"];
            u.AbsensiID = (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { u.JadwalUjianID }, u.Siswa)["data"]["jadwalUjianAbsensiID"];
            // The ids are read from the student's view after the attempt has started, then sorted.
            u.Soal = u.Muat().Select(s => (int)s["soalID"]).OrderBy(id => id).ToArray();
            return u;
        }

        /// <summary>The questions as the student loads them, with the answers saved so far.</summary>
        public JToken Muat() => Api.Call(HttpMethod.Get, "/api/ujian/" + JadwalUjianID, null, Siswa)["data"]["ujianPelajaran"][0]["dataSoal"];

        /// <summary>Saves one answer as the student does while working (POST api/ujian).</summary>
        public void Jawab(int soal, int jawaban) => Api.Call(HttpMethod.Post, "/api/ujian", new { JadwalUjianID, SoalID = Soal[soal], Jawaban = jawaban, JadwalUJianAbsensiID = AbsensiID }, Siswa);

        /// <summary>
        /// Works like Jawab but sends the text as JawabanEsai, for the essay question.
        /// </summary>
        public void JawabEsai(int soal, string jawaban) => Api.Call(HttpMethod.Post, "/api/ujian", new { JadwalUjianID, SoalID = Soal[soal], JawabanEsai = jawaban, JadwalUJianAbsensiID = AbsensiID }, Siswa);

        /// <summary>The answers saved in Kantong as the student reads them back, "question:answer:right" by question.</summary>
        public string[] Jawaban() => Api.Call(HttpMethod.Post, "/api/ujian/jawaban", new { JadwalUjianID, PaketID }, Siswa)["data"][0]["dataSoal"]
            .Select(s => System.Array.IndexOf(Soal, (int)s["soalID"]) + ":" + (string)s["jawaban"] + ":" + (int)s["nilai"]).OrderBy(s => s).ToArray();

        /// <summary>
        /// Takes the first detail row of the first result, which holds counts such as benar and
        /// kosong.
        /// </summary>
        public JToken Nilai() => Api.Call(HttpMethod.Get, "/api/ujian/nilai/" + JadwalUjianID, null, Siswa)["data"][0]["details"][0];
    }

    // J39 take an exam: start, load the questions (with my saved answers), finish (scored by SpGenerateNilaiV2)
    public class UjianTests
    {
        [Fact]
        public void StudentStartsLoadsTheQuestionsWithTheSavedAnswerAndFinishes()
        {
            var u = Ujian.Mulai();
            Assert.Equal(4, u.Soal.Length);
            Assert.All(u.Muat(), s => Assert.Null((int?)s["jawaban"]));

            u.Jawab(0, 1);
            // The saved answer appears on the next load of that same question.
            Assert.Equal(1, (int)u.Muat().Single(s => (int)s["soalID"] == u.Soal[0])["jawaban"]);

            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);
            // Finishing moves the attempt to status 3.
            Assert.Equal(3, (int)Api.Call(HttpMethod.Get, "/api/ujian/absen/" + u.AbsensiID, null, u.Siswa)["data"]["statusID"]);
            // Answer 1 matches the first key, so there is one right answer and the other three are
            // empty.
            Assert.Equal(new[] { 1, 3 }, new[] { (int)u.Nilai()["benar"], (int)u.Nilai()["kosong"] });
        }
    }
}
