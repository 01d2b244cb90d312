/*
 * Exercises the exam schedule and attendance endpoints. Each test builds a schedule and a student
 * through Bahan, starts an attempt with Mulai where it needs one, and then checks one action.
 * Calls passed the student login act as that student. The Forbidden checks go through Api.Send so
 * that the refused status code can be asserted. The tests cover listing and deleting a schedule,
 * resetting an attempt's clock, removing all attempts, counting and clearing fraud flags, and
 * reading the result reports before and after an answer is saved.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J38 exam schedules, J44 attempt resets, J45 fraud flags, J48 exam result reports with each student's answers (attempts started by ujian/mulai)
    public class UjianJadwalTests
    {
        /// <summary>
        /// Starts an attempt as the student and returns its attendance id, which the reset, fraud
        /// and report calls all key on.
        /// </summary>
        private static int Mulai(int jadwalUjianId, string siswa)
        {
            return (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { JadwalUjianID = jadwalUjianId }, siswa)["data"]["jadwalUjianAbsensiID"];
        }

        [Fact]
        public void ExamReachesTheSessionsStudentsWithItsQuestionCountAndIsDeleted()
        {
            var paket = Api.Unique("Paket TO ");
            int id = Bahan.JadwalUjian(paket);
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            // The unique package name used as Keyword keeps the list to this one schedule, so
            // Single holds.
            var jadwal = Api.Call(HttpMethod.Post, "/api/jadwalUjian/get/withAbsensi", new { PageIndex = 1, PageSize = 5, Keyword = paket, Filters = new object[0] }, siswa)["data"]["records"].Single();
            Assert.Equal(new[] { id.ToString(), "Umum 1", "SBMPTN" }, new[] { (string)jadwal["jadwalUjianID"], (string)jadwal["kelasSesiNama"], (string)jadwal["jenisName"] });
            // The info call is made with the student's login and expects the schedule's package to
            // carry one question.
            Assert.Equal(1, (int)Api.Call(HttpMethod.Get, "/api/jadwalUjian/info/" + id, null, siswa)["data"]["jumlahSoal"]);

            Api.Call(HttpMethod.Delete, "/api/jadwalujian?id=" + id);
            // After the delete, the detail endpoint returns null data for the id.
            Assert.Null(Api.Call(HttpMethod.Get, "/api/jadwalUjian/" + id)["data"]);
        }

        [Fact]
        public void AttemptClockIsResetAndOnlyTheAdministratorRemovesAllAttempts()
        {
            int id = Bahan.JadwalUjian(Api.Unique("Paket Reset "));
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            int absenId = Mulai(id, siswa);

            // The student is refused when it asks to reset its own attempt clock, and the same
            // call without the student login then succeeds.
            Assert.Equal(HttpStatusCode.Forbidden, Api.Send(HttpMethod.Get, "/api/JadwalUjianAbsensi/reset-waktu/" + absenId, null, Api.Login(siswa)).StatusCode);
            Api.Call(HttpMethod.Get, "/api/JadwalUjianAbsensi/reset-waktu/" + absenId);
            var absen = Api.Call(HttpMethod.Get, "/api/JadwalUjianAbsensi/" + absenId)["data"];
            // After the clock reset the attempt is expected at status 4 with retry 2.
            Assert.Equal(new[] { 4, 2 }, new[] { (int)absen["statusID"], (int)absen["retry"] });

            var body = new { JadwalUjianID = id };
            // Removing every attempt of the schedule is refused for the student. After the
            // permitted call, the attempt record reads back as null.
            Assert.Equal(HttpStatusCode.Forbidden, Api.Send(HttpMethod.Post, "/api/JadwalUjianAbsensi/reset-total-by-jadwalujianid", body, Api.Login(siswa)).StatusCode);
            Api.Call(HttpMethod.Post, "/api/JadwalUjianAbsensi/reset-total-by-jadwalujianid", body);
            Assert.Null(Api.Call(HttpMethod.Get, "/api/JadwalUjianAbsensi/" + absenId)["data"]);
        }

        [Fact]
        public void StudentsClientFlagsItselfAndTheAdministratorClearsTheSuspects()
        {
            var paket = Api.Unique("Paket Curang ");
            int id = Bahan.JadwalUjian(paket);
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            int absenId = Mulai(id, siswa);

            // Flagging is refused for the login that Api.Login() gives with no arguments, while
            // the attempt's own student may flag it.
            Assert.Equal(HttpStatusCode.Forbidden, Api.Send(HttpMethod.Put, "/api/JadwalUjianAbsensi/fraud/" + absenId, token: Api.Login()).StatusCode);
            // Each call adds one flag, so these two calls give totalFraud 2 below.
            Api.Call(HttpMethod.Put, "/api/JadwalUjianAbsensi/fraud/" + absenId, null, siswa);
            Api.Call(HttpMethod.Put, "/api/JadwalUjianAbsensi/fraud/" + absenId, null, siswa);
            var suspect = Api.Call(HttpMethod.Get, "/api/jadwalujianabsensi/suspect-kecurangan?PageIndex=1&PageSize=5&Keyword=" + paket)["data"]["records"].Single();
            Assert.Equal(new[] { absenId, 2 }, new[] { (int)suspect["jadwalUjianAbsensiID"], (int)suspect["totalFraud"] });   // flagged twice
            Assert.True((bool)suspect["isFraud"]);

            // The bulk clear is scoped by schedule id and sets isFraud back to false on its
            // attempts.
            Api.Call(HttpMethod.Put, "/api/jadwalujianabsensi/suspect-kecurangan/bulk", new { JadwalUjianID = id });
            Assert.False((bool)Api.Call(HttpMethod.Get, "/api/JadwalUjianAbsensi/" + absenId)["data"]["isFraud"]);
        }

        [Fact]
        public void ResultReportListsTheExamAndEachStudentPerSubject()
        {
            var paket = Api.Unique("Paket Laporan ");
            int id = Bahan.JadwalUjian(paket);
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            int absenId = Mulai(id, siswa);

            var filter = new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "jadwalUjianID", Operator = "==", Value = id } } };
            Assert.Equal(paket, (string)Api.Call(HttpMethod.Post, "/api/report/hasil-ujian", filter)["data"]["records"].Single()["namaPaket"]);
            var nilai = Api.Call(HttpMethod.Get, "/api/report/hasil-ujian/siswa/" + id)["data"].Single();
            // Before any answer is saved, the single question counts as empty (kosong 1).
            Assert.Equal(new[] { siswaId, 1, 1 }, new[] { (int)nilai["siswaID"], (int)nilai["jumlahSoal"], (int)nilai["details"].Single()["kosong"] });

            // The question id is read from the student's loaded exam, so the saved answer targets
            // a question that is really in this schedule.
            int soalId = (int)Api.Call(HttpMethod.Get, "/api/ujian/" + id, null, siswa)["data"]["ujianPelajaran"][0]["dataSoal"][0]["soalID"];
            Api.Call(HttpMethod.Post, "/api/ujian", new { JadwalUjianID = id, SoalID = soalId, Jawaban = 2, JadwalUJianAbsensiID = absenId }, siswa);
            var detail = Api.Call(HttpMethod.Get, "/api/report/hasil-ujian/detail/" + id)["data"].Single();
            Assert.Equal(paket, (string)detail["namaPaket"]);
            var jawaban = detail["detailJawaban"].Single();
            // The saved answer 2 is reported as the letter B in the detail report.
            Assert.Equal(soalId + ":B", (int)jawaban["soalID"] + ":" + (string)jawaban["jawabanAbjad"]);
        }
    }
}
