/*
 * Writes two questions into a new package section and reads them back through three listings. It
 * then edits the second question, deletes the first, and exports the section to Excel. The ids are
 * taken in ascending order, so the first and second questions match the order in which they were
 * written.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J22 write the questions of a package section, list them (full, simple and by GET), edit and delete by the default route (?id=), export to Excel
    public class SoalTests
    {
        [Fact]
        public void QuestionsAreWrittenListedEditedDeletedAndExported()
        {
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = Api.Unique("Paket Soal "), DataPaketPelajaran = new[] { new { PelajaranID = Bahan.Pelajaran(), Durasi = 30, TipeSkor = 1 } } })["data"];
            int bagian = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"];
            // Both questions share the same choices and answer key. Only the question text tells
            // them apart.
            Api.Call(HttpMethod.Post, "/api/soal/bulk", new[] { "Ibu kota Jawa Tengah?", "3 x 3 = ?" }.Select(p => new { PaketPelajaranID = bagian, Jenis = 1, TipeSkor = 1, Pertanyaan = p, Pilihan1 = "Semarang", Pilihan2 = "9", Jawaban = 1 }));
            // Sorting ascending by SoalID keeps the listed order equal to the insertion order. The
            // same search object drives both POST listings.
            var cari = new { PageIndex = 1, PageSize = 10, SortCol = "SoalID", SortDir = "asc", Filters = new[] { new { Field = "PaketPelajaranID", Operator = "=", Value = bagian } } };
            var soal = Api.Call(HttpMethod.Post, "/api/soal/get", cari)["data"]["records"];
            Assert.Equal(new[] { "Semarang", "Semarang" }, soal.Select(s => (string)s["pilihan1"]));
            Assert.Equal(new[] { "Ibu kota Jawa Tengah?", "3 x 3 = ?" }, Api.Call(HttpMethod.Post, "/api/soal/get-simple", cari)["data"]["records"].Select(s => (string)s["pertanyaan"]));
            // The GET listing binds its filter from the query string, where %3D encodes '='.
            Assert.Equal(2, (int)Api.Call(HttpMethod.Get, "/api/soal?PageIndex=1&PageSize=10&Filters[0].Field=PaketPelajaranID&Filters[0].Operator=%3D&Filters[0].Value=" + bagian)["data"]["totalRecords"]);

            int pertama = (int)soal[0]["soalID"], kedua = (int)soal[1]["soalID"];
            Api.Call(HttpMethod.Put, "/api/soal?id=" + kedua, new { SoalID = kedua, PaketPelajaranID = bagian, Jenis = 1, TipeSkor = 1, Pertanyaan = "3 x 3 = ?", Pilihan1 = "6", Pilihan2 = "9", Jawaban = 2 });
            Api.Call(HttpMethod.Delete, "/api/soal?id=" + pertama);
            // After one question is deleted, the section counts one question.
            Assert.Equal(1, (int)Api.Call(HttpMethod.Get, "/api/paketpelajaran/" + bagian)["data"]["jumlahSoal"]);

            // The export is read as raw bytes through Api.Send under the default login.
            var xlsx = Api.Send(HttpMethod.Post, "/api/soal/export/" + bagian, null, Api.Login()).Content.ReadAsByteArrayAsync().Result;
            using (var doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                // Each row becomes the text of its first four cells, joined by '|'.
                var baris = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().Select(r => string.Join("|", r.Elements<Cell>().Take(4).Select(c => c.InnerText))).ToArray();
                // The first row is the header. The remaining row is the edited question, with an
                // empty Bab cell.
                Assert.Equal(new[] { "Bab|Pertanyaan|Pilihan1|Pilihan2", "|3 x 3 = ?|6|9" }, baris);
            }
        }
    }
}
