/*
 * Drives the attendance endpoints over HTTP with a student made by Bahan.Siswa. The first test
 * checks in, is refused a second check-in the same day, checks out, and then finds the checkout in
 * today's date range and one attendance in the weekly report. The second test checks the student
 * in with a generated token. The token is accepted once and refused after that, and a later
 * seminar token request is refused because the student is already checked in.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J36 daily check-in/out and the attendance reports, J37 attendance tokens
    public class AbsensiTests
    {
        [Fact]
        public void StudentChecksInOnceADayChecksOutAndCountsInTheWeeklyReport()
        {
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            Api.Call(HttpMethod.Post, "/api/absensi/hadir", new { }, siswa);
            // A second check-in on the same day answers this message instead of adding a row,
            // which is why the report asserts below can expect exactly one record.
            Assert.Equal("Kamu sudah melakukan absensi hari ini.", (string)Api.Call(HttpMethod.Post, "/api/absensi/hadir", new { }, siswa)["message"]);
            int id = (int)Api.Call(HttpMethod.Get, "/api/absensi/today", null, siswa)["data"]["absensiID"];
            Api.Call(HttpMethod.Put, "/api/absensi/checkout/" + id, null, siswa);

            // Today's UTC date is used as both ends of the range, so Single fails if more than one
            // row was written today.
            var hari = DateTime.UtcNow.ToString("yyyy-MM-dd");
            Assert.NotNull((DateTime?)Api.Call(HttpMethod.Get, "/api/absensi/siswa/" + siswaId + "/daterange?startDate=" + hari + "&endDate=" + hari)["data"].Single()["checkOut"]);
            var filter = new { Filters = new[] { new { Field = "siswaID", Operator = "==", Value = siswaId } } };
            Assert.Equal(1, (int)Api.Call(HttpMethod.Post, "/api/report/weekly-attendance", filter)["data"]["records"].Single()["totalHadir"]);
        }

        [Fact]
        public void ScannedTokenChecksTheStudentInOnlyOnce()
        {
            int siswaId;
            var siswa = Bahan.Siswa(out siswaId);
            var token = (string)Api.Call(HttpMethod.Post, "/api/absensitoken/generate", null, siswa)["data"]["token"];
            // The token is used without the student's login, and reusing the same token must
            // answer token already used.
            Api.Call(HttpMethod.Post, "/api/absensitoken/use", new { Token = token, TypeID = 1 });
            Assert.Equal("token already used", (string)Api.Call(HttpMethod.Post, "/api/absensitoken/use", new { Token = token, TypeID = 1 })["message"]);

            Assert.Equal(siswaId, (int)Api.Call(HttpMethod.Get, "/api/absensi/today", null, siswa)["data"]["siswaID"]);
            var lagi = Api.Call(HttpMethod.Post, "/api/absensitoken/generate-seminar", new { JadwalStreamingID = (int?)null }, siswa);
            Assert.Equal("Kamu sudah melakukan absensi sebelumnya.", (string)lagi["message"]);
        }
    }
}
