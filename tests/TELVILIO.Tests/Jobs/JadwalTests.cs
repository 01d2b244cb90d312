/*
 * Holds three independent tests, each creating its own student through Bahan.Siswa and finding its
 * records by a unique text. The class-schedule test records attendance and checks the student's
 * own list. The streaming test reads a stream with the student's login and through the cache
 * route, then updates, reads and deletes it. The discussion test checks that only the student
 * named on a discussion sees it.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J33 class schedules and their attendance, J34 live-streaming schedules, J35 discussion sessions
    public class JadwalTests
    {
        [Fact]
        public void ClassAttendanceIsRecordedAndTheSessionsStudentsSeeTheSchedule()
        {
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            var catatan = Api.Unique("Bab ");
            // The schedule is put a day ahead in session 1; the next step expects the new student
            // among that schedule's attendance rows.
            Api.Call(HttpMethod.Post, "/api/jadwalkelas", new { CabangID = 1, KelasSesiID = 1, PelajaranID = Bahan.Pelajaran(), Durasi = 90, Tanggal = DateTime.UtcNow.AddDays(1), StatusID = 1, Catatan = catatan });
            // The create response is not read; the schedule is found among the newest 20 by its
            // unique note, so more than 20 newer schedules would make First throw.
            int id = (int)Api.Call(HttpMethod.Get, "/api/jadwalkelas?PageIndex=1&PageSize=20&SortCol=JadwalKelasID&SortDir=desc")["data"]["records"].First(j => (string)j["catatan"] == catatan)["jadwalKelasID"];
            Assert.Contains(siswaId, Api.Call(HttpMethod.Get, "/api/jadwalKelas/" + id)["data"]["siswaAbsensi"].Select(s => (int)s["siswaID"]));

            var absen = new[] { new { JadwalKelasID = id, SiswaID = siswaId, Absen = "H", Sikap = "Baik", PostTest = 85 } };
            Api.Call(HttpMethod.Post, "/api/jadwalKelas/absensi", new { JadwalKelasID = id, MetodeID = 1, Catatan = catatan, SiswaAbsensi = absen });
            // Single throws unless exactly one attendance row comes back.
            var tercatat = Api.Call(HttpMethod.Get, "/api/jadwalKelas/" + id)["data"]["siswaAbsensi"].Single();
            // PostTest was sent as a number and is read back as the string '85'.
            Assert.Equal(new[] { "H", "85" }, new[] { (string)tercatat["absen"], (string)tercatat["postTest"] });
            var milikSiswa = Api.Call(HttpMethod.Get, "/api/jadwalkelas?PageIndex=1&PageSize=50&SortCol=JadwalKelasID&SortDir=desc", null, siswa)["data"]["records"];
            // The student's own list covers only the newest 50 schedules.
            Assert.Contains(id, milikSiswa.Select(j => (int)j["jadwalKelasID"]));
        }

        [Fact]
        public void StreamingReachesTheSessionsStudentsAndIsReadFromTheCache()
        {
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            var judul = Api.Unique("Live ");
            var mulai = DateTime.UtcNow.AddDays(2);
            Api.Call(HttpMethod.Post, "/api/jadwalstreaming", new { Tipe = 1, KelasID = 1, KelasSesiID = 1, CabangID = 1, TanggalMulai = mulai, TanggalSelesai = mulai.AddHours(2), Judul = judul, Link = "https://meet.example/x", StatusID = 1 });
            // Read with the student's login and found only by the unique title; Tipe 1 shows as
            // 'PerKelas'.
            var live = Api.Call(HttpMethod.Post, "/api/JadwalStreaming/get", new { PageIndex = 1, PageSize = 5, Keyword = judul, Filters = new object[0] }, siswa)["data"]["records"].Single();
            Assert.Equal(new[] { "PerKelas", "Umum 1" }, new[] { (string)live["tipeNama"], (string)live["kelasSesiNama"] });

            int id = (int)live["jadwalStreamingID"];
            // The first link is read through the cache route before any update; the changed link
            // is then checked on the plain GET, not the cache.
            Assert.Equal("https://meet.example/x", (string)Api.Call(HttpMethod.Get, "/api/JadwalStreaming/cache/" + id, null, siswa)["data"]["link"]);
            // The update body leaves out TanggalSelesai.
            Api.Call(HttpMethod.Put, "/api/jadwalstreaming?id=" + id, new { JadwalStreamingID = id, Tipe = 1, KelasID = 1, KelasSesiID = 1, CabangID = 1, TanggalMulai = mulai, Judul = judul, Link = "https://meet.example/y", StatusID = 1 });
            Assert.Equal("https://meet.example/y", (string)Api.Call(HttpMethod.Get, "/api/JadwalStreaming/" + id)["data"]["link"]);
            Api.Call(HttpMethod.Delete, "/api/jadwalstreaming?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/JadwalStreaming/" + id)["data"]);
        }

        [Fact]
        public void StudentsDiscussionIsSeenByItOnlyAndRatedAfterwards()
        {
            // The teacher and subject are set up once and sent unchanged in both the create and
            // the update.
            int siswaId, lainId, pengajarId = Bahan.Pengajar(), pelajaranId = Bahan.Pelajaran();
            var siswa = Bahan.Siswa(out siswaId);
            var lain = Bahan.Siswa(out lainId);
            var tema = Api.Unique("Integral ");
            var mulai = DateTime.UtcNow.AddDays(3);
            // Created with the student's own login for the student's own id.
            Api.Call(HttpMethod.Post, "/api/jadwaldiskusi", new { CabangID = 1, SiswaID = siswaId, PengajarID = pengajarId, PelajaranID = pelajaranId, Tema = tema, TanggalMulai = mulai, StatusID = 1 }, siswa);
            var diskusi = Api.Call(HttpMethod.Get, "/api/jadwaldiskusi?PageIndex=1&PageSize=5", null, siswa)["data"]["records"].Single();
            Assert.Equal(tema, (string)diskusi["tema"]);
            // A second new student gets an empty list, so the list holds only discussions naming
            // the caller.
            Assert.Empty(Api.Call(HttpMethod.Get, "/api/jadwaldiskusi?PageIndex=1&PageSize=5", null, lain)["data"]["records"]);

            int id = (int)diskusi["jadwalDiskusiID"];
            // The update repeats every field, moving StatusID to 2 and adding the teacher rating.
            Api.Call(HttpMethod.Put, "/api/jadwaldiskusi?id=" + id, new { JadwalDiskusiID = id, CabangID = 1, SiswaID = siswaId, PengajarID = pengajarId, PelajaranID = pelajaranId, Tema = tema, TanggalMulai = mulai, StatusID = 2, RatingPengajar = 5 });
            Assert.Equal(5, (int)Api.Call(HttpMethod.Get, "/api/jadwalDiskusi/" + id)["data"]["ratingPengajar"]);
            Api.Call(HttpMethod.Delete, "/api/jadwaldiskusi?id=" + id);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/jadwalDiskusi/" + id)["data"]);
        }
    }
}
