using System.Net.Http;
using System.Text;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J70 the TOEFL/EA certificate of an attempt: its number (issued once) and its PDF drawn on the background template
    public class SertifikatTests
    {
        [Fact]
        public void TheCertificateOfAnAttemptKeepsItsNumberAndIsDownloadedAsPdf()
        {
            int jadwalUjianId = Bahan.JadwalUjian(Api.Unique("Paket TOEFL "));
            var pembeli = new Pembeli();
            int absenId = (int)Api.Call(HttpMethod.Post, "/api/ujian/mulai", new { JadwalUjianID = jadwalUjianId }, pembeli.Login)["data"]["jadwalUjianAbsensiID"];

            var sertifikat = Api.Call(HttpMethod.Get, "/api/global/sertifikat-ea/" + absenId, null, pembeli.Login)["data"];
            Assert.Equal(pembeli.Nama, (string)sertifikat["siswaNama"]);
            Assert.EndsWith("/EA/TOEFL/" + (string)sertifikat["monthRomawi"] + "/" + (int)sertifikat["year"], (string)sertifikat["nomorSertifikat"]);
            Assert.Equal((string)sertifikat["nomorSertifikat"], (string)Api.Call(HttpMethod.Get, "/api/global/sertifikat-ea/" + absenId, null, pembeli.Login)["data"]["nomorSertifikat"]);

            var pdf = Api.Send(HttpMethod.Post, "/api/global/download-sertifikat-ea/" + absenId, null, Api.Login(pembeli.Login));
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            Assert.Equal("SERTIFIKAT-TOEFL-" + absenId + ".pdf", pdf.Content.Headers.ContentDisposition.FileName);
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.Content.ReadAsByteArrayAsync().Result, 0, 4));
        }
    }
}
