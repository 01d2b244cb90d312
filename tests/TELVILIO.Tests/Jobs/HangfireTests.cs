/*
 * Finishes an attempt through the background-job route, then polls the job dashboard with the
 * administrator login until a succeeded job naming this attempt appears. Dashboard fails the test
 * unless the page returns 200. It also HTML-decodes the body so the job's escaped JSON arguments
 * can be matched as plain text.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J73 Hangfire on HangfireConn: finishing with selesai-bulk-hangfire enqueues UjianHelper.ProcessKantongOperations,
    // a worker writes the answers into Kantong and the dashboard (an administrator's, not a student's) lists the job as succeeded
    public class HangfireTests
    {
        static string Dashboard(string path)
        {
            var page = Api.Send(HttpMethod.Get, "/e0gkQ9TnfvhdZqI8" + path, null, Api.Login());
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            return WebUtility.HtmlDecode(page.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void FinishedAttemptIsStoredByAJobTheDashboardListsAsSucceeded()
        {
            var u = Ujian.Mulai();
            var jawaban = new[] { new { SoalID = u.Soal[0], Jawaban = 1 }, new { SoalID = u.Soal[1], Jawaban = 3 } };
            Api.Call(HttpMethod.Post, "/api/ujian/selesai-bulk-hangfire", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID, KantongJson = jawaban }, u.Siswa);

            // The argument is matched as it appears on the decoded page, with backslash-escaped
            // quotes; the trailing comma keeps an id such as 12 from matching 123.
            var argumen = "\\\"JadwalUjianAbsensiID\\\":" + u.AbsensiID + ",";
            string job = null;
            // Polls at most 60 times with a one-second sleep after each pass, so a job that never
            // succeeds fails the NotNull check after about a minute; each pass opens every listed
            // job's detail page until one holds the argument.
            for (int i = 0; i < 60 && job == null; i++, Thread.Sleep(1000))
                job = Regex.Matches(Dashboard("/jobs/succeeded"), "/jobs/details/(\\d+)\">#").Cast<Match>().Select(m => m.Groups[1].Value)
                    .FirstOrDefault(id => Dashboard("/jobs/details/" + id).Contains(argumen));
            Assert.NotNull(job);
            Assert.Contains("UjianHelper.ProcessKantongOperations", Dashboard("/jobs/details/" + job));

            Assert.Equal(new[] { "0:1:1", "1:3:0" }, u.Jawaban());
            // The job's detail link must be absent from the fetched queue page.
            Assert.DoesNotContain("/jobs/details/" + job + "\"", Dashboard("/jobs/enqueued/fetched/default"));   // done, so off the queue
            // The same dashboard page must answer 403 to a student login.
            Assert.Equal(HttpStatusCode.Forbidden, Api.Send(HttpMethod.Get, "/e0gkQ9TnfvhdZqI8/jobs/succeeded", null, Api.Login(u.Siswa, "telvilio123")).StatusCode);
        }
    }
}
