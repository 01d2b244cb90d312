/*
 * Checks receipt vouchers end to end. A package is created with a code, and a one-row Excel sheet
 * pairing a new receipt number with that code is written to the temp folder and uploaded. The
 * voucher is then found by its number. A new buyer buys the package and submits the receipt number
 * as the payment name. The voucher is then expected to be marked used and linked to that purchase,
 * while another member's administrator can neither change nor read it.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using TELVILIO.Common.Handlers;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J63 book-receipt vouchers: imported from Excel, then a buyer of the free package names the receipt and owns the package
    public class ResiTests
    {
        [Fact]
        public void AnImportedReceiptUnlocksThePackageOfItsCode()
        {
            var kode = Api.Unique("BUKU");
            int paketId = Toko.Paket(Api.Unique("Paket Buku "), kode: kode);
            var resi = Api.Unique("RESI").ToUpper();
            var tabel = new DataTable();
            // The columns are named A to C, so the header names go in as the first data row,
            // followed by one receipt with quantity 1.
            tabel.Columns.Add("A"); tabel.Columns.Add("B"); tabel.Columns.Add("C");
            tabel.Rows.Add("NomorResi", "KodePaketProgram", "Jumlah");
            tabel.Rows.Add(resi, kode, "1");
            var xlsx = Path.Combine(Path.GetTempPath(), resi + ".xlsx");
            new ExcelHandler().ExportDataSetToExcel(new DataSet { Tables = { tabel } }, xlsx);
            var impor = Bahan.Unggah("/api/global/daftarresi/import", "resi.xlsx", File.ReadAllBytes(xlsx), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            Assert.Equal("Success import 1 nomor resi baru !", (string)impor["message"]);
            var filter = new[] { new { Field = "NomorResi", Operator = "=", Value = resi } };
            int id = (int)Api.Call(HttpMethod.Post, "/api/global/daftarresi/get", new { PageIndex = 1, PageSize = 5, Filters = filter })["data"]["records"].Single()["daftarResiID"];

            var pembeli = new Pembeli();
            int beliId = (int)Api.Call(HttpMethod.Post, "/api/global/paket-program/beli", new { PaketProgramID = paketId, Jenis = 1, MetodeBayar = 1 }, pembeli.Login)["data"]["paketProgramBeliID"];
            Api.Call(HttpMethod.Post, "/api/global/paket-program/bukti", new { PaketProgramBeliID = beliId, AtasNama = resi }, pembeli.Login);
            // Submitting a matching receipt is expected to move the purchase to status 3 with no
            // admin step in between.
            Assert.Equal(3, (int)pembeli.Keranjang(beliId)["statusID"]);
            Api.Call(HttpMethod.Put, "/api/global/daftarresi", new { DaftarResi = new { DaftarResiID = id, StatusID = 0 } }, "admin#MAX");   // not another member's
            var voucher = Api.Call(HttpMethod.Get, "/api/global/daftarresi/" + id)["data"];
            // beliIds lists purchase ids, each followed by a comma, so purchase 42 would read
            // '42,'; dipakai 1 and statusID 1 show that the earlier PUT by admin#MAX changed
            // nothing.
            Assert.Equal(new[] { "1", "1", beliId + "," }, new[] { (string)voucher["dipakai"], (string)voucher["statusID"], (string)voucher["beliIds"] });
            Assert.Null(Api.Call(HttpMethod.Get, "/api/global/daftarresi/" + id, null, "admin#MAX")["data"]);   // not another member's
        }
    }
}
