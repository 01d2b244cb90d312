/*
 * Creates a package with one section and uploads a two-question sheet built in memory to that
 * section, then reads the questions back sorted by id. It next has soal/upload2 write the batch
 * template into a fresh folder under the API's App_Data/Upload and checks the files there. Last,
 * it uploads the template ZIP to the same section and checks the last question's text for an image
 * tag.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J23 import questions from Excel or a ZIP (the template of soal/upload2): ImportService.ImportSoal reads the sheet (header row) and bulk-copies it into Soal
    public class ImportSoalTests
    {
        /// <summary>
        /// Builds a one-sheet workbook named 'Soal' without shared strings; int values become
        /// numeric cells and every other value is cast to string as inline text, so a value of
        /// another type throws InvalidCastException.
        /// </summary>
        static byte[] Excel(params object[][] baris)
        {
            using (var ms = new MemoryStream())
            {
                using (var doc = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
                {
                    var buku = doc.AddWorkbookPart();
                    var lembar = buku.AddNewPart<WorksheetPart>();
                    lembar.Worksheet = new Worksheet(new SheetData(baris.Select(b => new Row(b.Select(v => v is int
                        ? new Cell { DataType = CellValues.Number, CellValue = new CellValue(v.ToString()) }
                        : new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text((string)v)) })))));
                    buku.Workbook = new Workbook(new Sheets(new Sheet { Id = buku.GetIdOfPart(lembar), SheetId = 1, Name = "Soal" }));
                }
                // ToArray runs after the document is disposed, because disposing it is what writes
                // the package into the stream.
                return ms.ToArray();
            }
        }

        [Fact]
        public void QuestionsOfAnExcelSheetFillTheSection()
        {
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = Api.Unique("Paket Impor "), DataPaketPelajaran = new[] { new { PelajaranID = Bahan.Pelajaran(), Durasi = 30, TipeSkor = 1 } } })["data"];
            int id = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"];
            // The first row is the header; the second row gives Jenis as the text 'PG', the third
            // as the number 1, and the read-back below expects jenis 1 for both.
            var xlsx = Excel(new object[] { "Jenis", "Pertanyaan", "Pilihan 1", "Pilihan 2", "Jawaban" },
                new object[] { "PG", "Ibu kota Jawa Barat?", "Bandung", "Bogor", 1 },
                new object[] { 1, "2 + 2 = ?", "3", "4", 2 });
            // The extra form field Type is 0 for this sheet and 2 for the ZIP below.
            var hasil = Bahan.Unggah("/api/soal/upload/" + id, "soal.xlsx", xlsx, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Type", "0");
            Assert.Equal(200, (int)hasil["statusCode"]);

            // Sorted by SoalID ascending so the rows come back in upload order and the ZIP's
            // question is last.
            var cari = new { PageIndex = 1, PageSize = 10, SortCol = "SoalID", SortDir = "asc", Filters = new[] { new { Field = "PaketPelajaranID", Operator = "=", Value = id } } };
            var soal = Api.Call(HttpMethod.Post, "/api/soal/get", cari)["data"]["records"];
            Assert.Equal(new[] { "1:Ibu kota Jawa Barat?:Bogor:1", "1:2 + 2 = ?:4:2" }, soal.Select(s => (int)s["jenis"] + ":" + (string)s["pertanyaan"] + ":" + (string)s["pilihan2"] + ":" + (int)s["jawaban"]));

            // the template of soal/upload2 (the question sheet and the image it names) imports as a ZIP as it stands
            var upload = Path.Combine(Path.GetDirectoryName(typeof(ImportSoalTests).Assembly.Location), "../../../../../002_TELVILIOAPI/App_Data/Upload/");
            var folder = Api.Unique("Format");
            Api.Send(HttpMethod.Get, "/api/soal/upload2/" + folder);
            // The folder must hold just the two template files; they are sorted because GetFiles
            // promises no order.
            Assert.Equal(new[] { "Format_Soal.xlsx", "gambar1.png" }, Directory.GetFiles(upload + folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(200, (int)Bahan.Unggah("/api/soal/upload/" + id, "Format_Soal_Batch.zip", File.ReadAllBytes(upload + "Format_Soal_Batch.zip"), "application/zip", "Type", "2")["statusCode"]);
            // The question from the ZIP must now point its image at a /s/file/ link.
            Assert.Matches("^Perhatikan <img src=\"[^\"]+/s/file/\\w+\" /> berikut", (string)Api.Call(HttpMethod.Post, "/api/soal/get", cari)["data"]["records"].Last()["pertanyaan"]);
        }
    }
}
