/*
 * Reads the dashboard of member PSD, adds one branch as its administrator, and expects the branch
 * counter to rise by exactly one while the active student count stays unchanged.
 */
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J47 tenant dashboard counters (member PSD, which no other test writes to)
    public class DashboardTests
    {
        [Fact]
        public void BranchCounterGrowsWithANewBranchOfTheMember()
        {
            var awal = Api.Call(HttpMethod.Get, "/api/dashboard", null, "admin#PSD")["data"];
            Api.Call(HttpMethod.Post, "/api/cabang", new { Nama = Api.Unique("Cabang PSD "), Kota = "Solo" }, "admin#PSD");
            var akhir = Api.Call(HttpMethod.Get, "/api/dashboard", null, "admin#PSD")["data"];
            Assert.Equal((int)awal["jumlahCabang"] + 1, (int)akhir["jumlahCabang"]);
            Assert.Equal((int)awal["jumlahSiswaAktif"], (int)akhir["jumlahSiswaAktif"]);
        }
    }
}
