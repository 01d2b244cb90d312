/*
 * Creates a package with a try-out, puts two students in a new class session, and gives the
 * package to the whole session. It then checks that package's row in the monthly purchase summary
 * and that the summary's total is the sum of its rows. The month and year come from UtcNow, so the
 * new purchases fall in the month being queried.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J50 monthly purchase summary: procedure GetSummaryPembelian (GlobalConnection) over the paid purchases of the month
    public class SumPembelianTests
    {
        [Fact]
        public void SummaryCountsThePaidPurchasesOfThePackage()
        {
            var kode = Api.Unique("PP");
            // The base price is 150000 and the regular price is 175000. The summary below reports
            // the regular price but totals the base price.
            Api.Call(HttpMethod.Post, "/api/global/paket-program", new { Kode = kode, Nama = "Program " + kode, Tipe = 1, StatusID = 1, PaketReguler = true, HargaBaseReguler = 150000, HargaReguler = 175000, AdaTryout = true });
            int paketProgramId = (int)Api.Call(HttpMethod.Post, "/api/global/master-paket-program", new { PageIndex = 1, PageSize = 5, Keyword = kode })["data"]["records"].Single()["paketProgramID"];

            // A random number from 2 up to int.MaxValue - 1 makes a clash with an existing session
            // unlikely.
            Api.Call(HttpMethod.Post, "/api/kelassesi", new { Kode = kode, Nama = "Sesi " + kode, CabangID = 1, ProgramID = 1, KelasID = 1, TahunAjaranID = 1, Nomor = new Random().Next(2, int.MaxValue), StatusID = 1 });
            int kelasSesiId = (int)Api.Call(HttpMethod.Post, "/api/kelasSesi/get", new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "Kode", Operator = "=", Value = kode } } })["data"]["records"].Single()["kelasSesiID"];
            foreach (var n in new[] { 1, 2 })
                Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = Api.Unique("sw"), Nama = "Pembeli " + n, CabangID = 1, KelasSesiID = kelasSesiId, ProgramID = 1 });
            // The message counts the two students of the new session, each of whom receives the
            // package.
            Assert.Equal("Success inject 2 data.", (string)Api.Call(HttpMethod.Post, "/api/global/inject-paket-program", new { KelasSesiID = kelasSesiId, PaketProgramID = paketProgramId, Jenis = 2 })["message"]);

            var now = DateTime.UtcNow;
            var ringkasan = Api.Call(HttpMethod.Get, "/api/global/sum-pembelian?month=" + now.Month + "&year=" + now.Year)["data"];
            var baris = ringkasan["details"].Single(d => (int)d["paketProgramID"] == paketProgramId);
            // The row reports the price 175000 and two registrants. Its total is 2 x 150000 =
            // 300000, and adaTryout is 1.
            Assert.Equal(new[] { 175000, 2, 300000, 1 }, new[] { (int)baris["harga"], (int)baris["jumlahPendaftar"], (int)baris["total"], (int)baris["adaTryout"] });
            // Totals are summed as long, so a large month cannot overflow int.
            Assert.Equal(ringkasan["details"].Sum(d => (long)d["total"]), (long)ringkasan["total"]);
        }
    }
}
