/*
 * Builds small Excel files from rows of strings and uploads two of them: one creates a teacher,
 * the other a student whose KodeCoach is that teacher's code. The teacher sheet goes first because
 * the student row names its code. The test then logs in as the new student and reads its record by
 * username.
 */
using System.Data;
using System.IO;
using System.Net.Http;
using TELVILIO.Common.Handlers;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J09 bulk import from Excel (header row): a teacher (import/pengajar), then a student coached by that teacher's code (import/siswa), who logs in with PasswordDefault
    public class ImportSiswaTests
    {
        /// <summary>
        /// Makes one untyped column per cell of the first row and adds every row, header included,
        /// as data. It exports through ExcelHandler to a uniquely named temp file and returns that
        /// file's bytes; a row longer than the first would not fit the columns.
        /// </summary>
        static byte[] Excel(params string[][] baris)
        {
            var tabel = new DataTable();
            foreach (var _ in baris[0]) tabel.Columns.Add();
            foreach (var b in baris) tabel.Rows.Add(b);
            var xlsx = Path.Combine(Path.GetTempPath(), Api.Unique("impor") + ".xlsx");
            new ExcelHandler().ExportDataSetToExcel(new DataSet { Tables = { tabel } }, xlsx);
            return File.ReadAllBytes(xlsx);
        }

        [Fact]
        public void TeacherAndStudentOfAnExcelSheetAreCreated()
        {
            string kode = Api.Unique("KC"), guru = Api.Unique("guru"), siswa = Api.Unique("imp"), xlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            var hasil = Bahan.Unggah("/api/import/pengajar", "guru.xlsx", Excel(new[] { "KodeCabang", "Username", "Kode", "Nama", "JenisKelamin", "Telepon", "Email", "Alamat" },
                new[] { "admin", guru, kode, "Guru Impor", "P", "0812", guru + "@example.com", "Bandung" }), xlsx);
            Assert.Equal("Success import 1 pengajar baru !", (string)hasil["message"]);

            hasil = Bahan.Unggah("/api/import/siswa", "siswa.xlsx", Excel(new[] { "KodeCabang", "KodeTahunAjar", "Username", "KodeCoach", "KodeKelasSesi", "NamaSiswa", "JenisKelamin", "Telepon", "NamaIbu", "TeleponIbu", "NamaAyah", "TeleponAyah" },
                new[] { "admin", "2025-1", siswa, kode, "UMUM-1", "Siswa Impor", "L", "0813", "Ibu Ani", "0814", "Pak Adi", "0815" }), xlsx);
            Assert.Equal("Success import 1 siswa baru !", (string)hasil["message"]);

            // The login joins the imported username to the DEMO member code.
            Api.Login(siswa + "#DEMO", "telvilio123");
            var data = Api.Call(HttpMethod.Get, "/api/siswa/username/" + siswa)["data"];
            // The record shows the class session and school year named by the codes in the sheet.
            Assert.Equal(new[] { "Siswa Impor", "Umum 1", "2025/2026" }, new[] { (string)data["nama"], (string)data["namaKelasSesi"], (string)data["namaTahunAjaran"] });
        }
    }
}
