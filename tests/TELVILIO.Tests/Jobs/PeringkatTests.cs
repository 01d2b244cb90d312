/*
 * Checks that two students finishing the same exam are ranked by their number of right answers,
 * and that the leaderboard of the last finished package marks the caller's own row. It then checks
 * the per-subject right and wrong counts in the ranking for member MAX. Every finish call comes
 * before the ranking reads, because scoring happens only at ujian/selesai.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J51 rankings of an exam (g/ranking, for the administrator; o/ranking for the Obsato storefront) and the leaderboard of my last finished package (g/leaderboard), both after scoring at ujian/selesai;
    // the leaderboard lists my row twice when I am in its top 5 (GetLeadboard adds it again), hence Distinct
    public class PeringkatTests
    {
        [Fact]
        public void SecondStudentOutranksTheFirst()
        {
            var u = Ujian.Mulai();
            // The first student picks choice 1 for the first question, which the ranking below
            // counts as its one right answer.
            u.Jawab(0, 1);
            var lawan = Bahan.Siswa(out _);
            // The second student starts the same schedule under its own login, and the returned
            // attendance id names its attempt in every later call.
            int absensi = (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { u.JadwalUjianID }, lawan)["data"]["jadwalUjianAbsensiID"];
            // Choices 1, 2 and 3 go to the first three questions, and the ranking expects all
            // three to be right.
            foreach (var i in new[] { 0, 1, 2 })
                Api.Call(HttpMethod.Post, "/api/ujian", new { u.JadwalUjianID, SoalID = u.Soal[i], Jawaban = i + 1, JadwalUJianAbsensiID = absensi }, lawan);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = absensi }, lawan);
            // The first student finishes last, so both attempts are scored before the ranking is
            // read.
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            var ranking = Api.Call(HttpMethod.Post, "/api/global/ranking", new { u.JadwalUjianID, WithDetail = true })["data"]["records"];
            // Each row is formatted as "rank:name:right". A login such as "sw1#DEMO" gives the
            // name "Siswa sw1", which is why the expected names split on '#'.
            Assert.Equal(new[] { "1:Siswa " + lawan.Split('#')[0] + ":3", "2:Siswa " + u.Siswa.Split('#')[0] + ":1" }, ranking.Select(r => (int)r["ranking"] + ":" + (string)r["namaSiswa"] + ":" + (int)r["details"][0]["benar"]));

            // With an empty paketId, the leaderboard falls back to the caller's last finished
            // package, as the next assertion confirms.
            var papan = Api.Call(HttpMethod.Get, "/api/global/leaderboard?paketId=", null, u.Siswa)["data"];
            Assert.Equal(u.PaketID, (int)papan["paketID"]);
            Assert.Equal(new[] { "1:False", "2:True" }, papan["records"].Select(r => (int)r["ranking"] + ":" + (bool)r["isMine"]).Distinct());

            // o/ranking ranks the exams of member MAX; each subject's right and wrong answers come from JadwalUjianNilai
            const string max = "admin#MAX";
            // The unique code keeps the package, schedule and student apart from other runs, so
            // the Single lookups below find exactly one row.
            var kode = Api.Unique("ob");
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = "Paket " + kode, DataPaketPelajaran = new[] { new { PelajaranID = Bahan.Pelajaran(), Durasi = 60, TipeSkor = 1 } } }, max)["data"];
            // There are two questions, with keys 1 and 2.
            Api.Call(HttpMethod.Post, "/api/soal/bulk", new[] { 1, 2 }.Select(k => new { PaketPelajaranID = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"], Jenis = 1, TipeSkor = 1, Pertanyaan = "Soal " + k, Pilihan1 = "a", Pilihan2 = "b", Jawaban = k }), max);
            // The schedule starts five minutes in the past, so the student can start it at once.
            Api.Call(HttpMethod.Post, "/api/jadwalujian", new { CabangID = 2, KelasSesiID = 2, PaketID = (int)paket["paketID"], PengajarID = Bahan.Pengajar(), Sesi = 1, Durasi = 120, Tanggal = System.DateTime.UtcNow.AddMinutes(-5), Jenis = 1, JenisWaktu = 1 }, max);
            int jadwal = (int)Api.Call(HttpMethod.Post, "/api/jadwalUjian/get", new { PageIndex = 1, PageSize = 5, Keyword = "Paket " + kode, Filters = new object[0] }, max)["data"]["records"].Single()["jadwalUjianID"];
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = kode, Nama = "Siswa " + kode, CabangID = 2, KelasSesiID = 2, ProgramID = 2, TahunAjaranID = 2 }, max);
            var siswa = kode + "#MAX";
            Api.Login(siswa, "telvilio123");
            int absen = (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { JadwalUjianID = jadwal }, siswa)["data"]["jadwalUjianAbsensiID"];
            // The question ids are read from the student's exam view. Choice 1 for both questions
            // gives one right and one wrong.
            foreach (var s in Api.Call(HttpMethod.Get, "/api/ujian/" + jadwal, null, siswa)["data"]["ujianPelajaran"][0]["dataSoal"])
                Api.Call(HttpMethod.Post, "/api/ujian", new { JadwalUjianID = jadwal, SoalID = (int)s["soalID"], Jawaban = 1, JadwalUJianAbsensiID = absen }, siswa);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { JadwalUjianID = jadwal, JadwalUjianAbsensiID = absen }, siswa);
            // The two Single calls require exactly one ranked student and one subject detail for
            // this package.
            var rinci = Api.Call(HttpMethod.Post, "/api/obsato/ranking", new { Id = (int)paket["paketID"], WithDetail = true }, max)["data"]["records"].Single()["details"].Single();
            Assert.Equal("1:1", (int)rinci["benar"] + ":" + (int)rinci["salah"]);
        }
    }
}
