using System.IO;
using System.Linq;
using System.Net.Http;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J23 import questions from Excel: ImportService.ImportSoal reads the sheet (header row) and bulk-copies it into Soal
    public class ImportSoalTests
    {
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
                return ms.ToArray();
            }
        }

        [Fact]
        public void QuestionsOfAnExcelSheetFillTheSection()
        {
            var paket = Api.Call(HttpMethod.Post, "/api/paket", new { Nama = Api.Unique("Paket Impor "), DataPaketPelajaran = new[] { new { PelajaranID = Bahan.Pelajaran(), Durasi = 30, TipeSkor = 1 } } })["data"];
            int id = (int)paket["dataPaketPelajaran"][0]["paketPelajaranID"];
            var xlsx = Excel(new object[] { "Jenis", "Pertanyaan", "Pilihan 1", "Pilihan 2", "Jawaban" },
                new object[] { "PG", "Ibu kota Jawa Barat?", "Bandung", "Bogor", 1 },
                new object[] { 1, "2 + 2 = ?", "3", "4", 2 });
            var hasil = Bahan.Unggah("/api/soal/upload/" + id, "soal.xlsx", xlsx, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "Type", "0");
            Assert.Equal(200, (int)hasil["statusCode"]);

            var soal = Api.Call(HttpMethod.Post, "/api/soal/get", new { PageIndex = 1, PageSize = 10, SortCol = "SoalID", SortDir = "asc", Filters = new[] { new { Field = "PaketPelajaranID", Operator = "=", Value = id } } })["data"]["records"];
            Assert.Equal(new[] { "1:Ibu kota Jawa Barat?:Bogor:1", "1:2 + 2 = ?:4:2" }, soal.Select(s => (int)s["jenis"] + ":" + (string)s["pertanyaan"] + ":" + (string)s["pilihan2"] + ":" + (int)s["jawaban"]));
        }
    }
}
