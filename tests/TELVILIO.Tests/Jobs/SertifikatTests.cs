/*
 * Buys a try-out package and starts its exam. It checks that the certificate number stays the same
 * across reads and that the certificate downloads as a PDF. After one right answer and finishing,
 * it checks the per-subject score of the TKA certificate and the UTBK score list. The attempt is
 * started before the certificate calls, because those calls are addressed by its attendance id.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J70 the TOEFL/EA certificate of an attempt: its number (issued once) and its PDF drawn on the background template;
    // once finished, the TKA certificate of the try-out package scores each subject by its share of right answers, and the UTBK
    // certificate data of the owner lists the attempt's score per subject (TempNilaiUjianUTBK)
    public class SertifikatTests
    {
        [Fact]
        public void TheCertificateOfAnAttemptKeepsItsNumberAndIsDownloadedAsPdf()
        {
            var nama = Api.Unique("Paket TOEFL ");
            int paketProgramId = Toko.Paket(nama);
            // Toko.Paket names the try-out schedule "Ujian " + package name, which is the same
            // lookup as Toko.Jadwal.
            int jadwalUjianId = (int)Api.Call(HttpMethod.Post, "/api/jadwalUjian/get", new { PageIndex = 1, PageSize = 5, Keyword = "Ujian " + nama, Filters = new object[0] })["data"]["records"].Single()["jadwalUjianID"];
            var pembeli = new Pembeli();
            // The buyer must own the package before the try-out can be started.
            Toko.Milik(pembeli, paketProgramId);
            int absenId = (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { JadwalUjianID = jadwalUjianId }, pembeli.Login)["data"]["jadwalUjianAbsensiID"];

            var sertifikat = Api.Call(HttpMethod.Get, "/api/global/sertifikat-ea/" + absenId, null, pembeli.Login)["data"];
            Assert.Equal(pembeli.Nama, (string)sertifikat["siswaNama"]);
            // The number ends with the Roman-numeral month and the year that the same response
            // reports.
            Assert.EndsWith("/EA/TOEFL/" + (string)sertifikat["monthRomawi"] + "/" + (int)sertifikat["year"], (string)sertifikat["nomorSertifikat"]);
            // A second read returns the same number, which shows the number is issued once and
            // then kept.
            Assert.Equal((string)sertifikat["nomorSertifikat"], (string)Api.Call(HttpMethod.Get, "/api/global/sertifikat-ea/" + absenId, null, pembeli.Login)["data"]["nomorSertifikat"]);

            // The download is a POST, and Api.Send is used so that the content headers and raw
            // bytes can be inspected.
            var pdf = Api.Send(HttpMethod.Post, "/api/global/download-sertifikat-ea/" + absenId, null, Api.Login(pembeli.Login));
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            Assert.Equal("SERTIFIKAT-TOEFL-" + absenId + ".pdf", pdf.Content.Headers.ContentDisposition.FileName);
            // A PDF file starts with the four bytes "%PDF".
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.Content.ReadAsByteArrayAsync().Result, 0, 4));

            int soalId = (int)Api.Call(HttpMethod.Get, "/api/ujian/" + jadwalUjianId, null, pembeli.Login)["data"]["ujianPelajaran"][0]["dataSoal"][0]["soalID"];
            // Choice 2 is the right answer of the single question that Toko.Paket's exam has.
            Api.Call(HttpMethod.Post, "/api/ujian", new { JadwalUjianID = jadwalUjianId, SoalID = soalId, Jawaban = 2, JadwalUJianAbsensiID = absenId }, pembeli.Login);
            Api.Call(HttpMethod.Post, "/api/ujian/selesai", new { JadwalUjianID = jadwalUjianId, JadwalUjianAbsensiID = absenId }, pembeli.Login);
            var mapel = Api.Call(HttpMethod.Get, "/api/global/hasil/sertifikat-tka?PaketProgramID=" + paketProgramId, null, pembeli.Login)["data"]["pelajaranWajib"].Single();
            // One right answer out of one question gives a score of 100, which falls in the
            // "ISTIMEWA" category.
            Assert.Equal("100:ISTIMEWA", (double)mapel["skor"] + ":" + (string)mapel["kategori"]);

            int siswaId = (int)Api.Call(HttpMethod.Get, "/api/siswa/username/" + pembeli.UserName)["data"]["siswaID"];
            var utbk = Api.Call(HttpMethod.Post, "/api/global/sertifikat-utbk", new { SiswaID = siswaId })["data"];
            // The single detail lists five scores. Only the first is filled, with 1, and the other
            // four are null.
            Assert.Equal(new double?[] { 1, null, null, null, null }, utbk["detail"].Single()["nilaiUTBK"].Select(n => (double?)n));
        }
    }
}
