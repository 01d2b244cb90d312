/*
 * Runs a Jenis 21 exam for one student. It renames the package's first subject, posts three timed
 * answers and finishes. It then checks the student's own score, the report filtered by package and
 * the last row of the Excel export. Last, it checks the message sent to the father's number once
 * the profile holds it.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J46 hitung cepat (Socratic exam, Jenis 21): my speed, the administrator's report and its Excel export, the result sent by WA-Blast (stand-in) to the parent
    public class HitungCepatTests
    {
        [Fact]
        public void SpeedIsScoredReportedExportedAndSentToTheParent()
        {
            var u = Ujian.Mulai(21);
            var bagian = Api.Call(HttpMethod.Get, "/api/paket/" + u.PaketID)["data"]["dataPaketPelajaran"][0];
            // The subject is renamed so the parent's message can be checked for the name
            // 'Penjumlahan'.
            Api.Call(HttpMethod.Put, "/api/pelajaran?id=" + (int)bagian["pelajaranID"], new { PelajaranID = (int)bagian["pelajaranID"], Kode = (string)bagian["kodePelajaran"], Nama = "Penjumlahan", StatusID = 1 });
            // Each triple is question index, answer and the duration sent as Durasi.
            foreach (var j in new[] { new[] { 0, 1, 3 }, new[] { 1, 2, 5 }, new[] { 2, 1, 4 } })
                Api.Call(HttpMethod.Post, "/api/ujian", new { u.JadwalUjianID, SoalID = u.Soal[j[0]], Jawaban = j[1], JadwalUJianAbsensiID = u.AbsensiID, Durasi = j[2] }, u.Siswa);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { u.JadwalUjianID, JadwalUjianAbsensiID = u.AbsensiID }, u.Siswa);

            var saya = Api.Call(HttpMethod.Get, "/api/ujian/nilai-hitung-cepat/" + u.JadwalUjianID, null, u.Siswa)["data"];
            Assert.Equal(new[] { 2.0, 1.0, 50.0, 6.0 }, new[] { (double)saya["totalBenar"], (double)saya["totalSalah"], (double)saya["persentaseBenar"], (double)saya["skor"] });

            var cari = new { PageIndex = 1, PageSize = 5, Filters = new[] { new { Field = "paketID", Operator = "=", Value = u.PaketID } } };
            var laporan = Api.Call(HttpMethod.Post, "/api/report/hitung-cepat", cari)["data"]["records"].Single();
            // The report's username is the login name before the '#'.
            Assert.Equal(u.Siswa.Split('#')[0], (string)laporan["username"]);
            var xlsx = Api.Send(HttpMethod.Post, "/api/report/hitung-cepat/export", cari, Api.Login()).Content.ReadAsByteArrayAsync().Result;
            // The export is read from memory; the last row's first three cells must be the row
            // number 1, the report's student name and the score with two decimals.
            using (var doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
                Assert.Equal("1|" + (string)laporan["siswaNama"] + "|6.00", string.Join("|", doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().Last().Elements<Cell>().Take(3).Select(c => c.InnerText)));

            // The number ends in the current tick count modulo 100000000, so each run sends to a
            // number the message query can single out.
            var wa = "0813" + System.DateTime.UtcNow.Ticks % 100000000;
            Api.Call(HttpMethod.Put, "/api/user/profile", new { Nama = (string)laporan["siswaNama"], NamaAyah = "Pak Budi", WaAyah = wa }, u.Siswa);
            Api.Call(HttpMethod.Post, "/api/report/notification-hitung-cepat", new { u.JadwalUjianID, SiswaID = (int)laporan["siswaID"] }, u.Siswa);
            // Single throws unless exactly one message went to this number.
            var pesan = (string)Pembeli.StandIn(HttpMethod.Get, "/_test/messages?channel=wablas&to=" + wa).Single()["message"];
            Assert.Contains("Bapak/Ibu *Pak Budi*", pesan);
            // Carriage returns are stripped so the multi-line expected text matches whichever line
            // endings the message uses.
            Assert.Contains("*Penjumlahan* ➕\nStatus: ⚫ *Gagap Hitung Kritis*\nKecepatan: 6.00 operasi/detik\nJumlah Benar: 2", pesan.Replace("\r", ""));
        }
    }
}
