/*
 * Registers a student on each storefront, gives it a freshly named package, works the try-out as
 * that student, then reads the chart endpoints with that student's login. The g/ half goes through
 * global/daftar and logs in as email#DEMO, then uses Toko.Milik and Toko.Jadwal. The o/ half
 * confirms the account with the pin from DaftarTests.Pin before logging in as email#MAX. Both
 * halves reuse the same package name, so the expected chart label is the same string.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J50 try-out charts of a student who registered on the storefront (g/daftar, o/daftar): the scored try-outs against their
    // average (TempTryoutKuHasilPaket) and per subject (TempNilaiUjianUTBK), on g/ for member DEMO and on o/ for member MAX
    public class GrafikTests
    {
        [Fact]
        public void TheRegistrantsScoredTryoutIsCharted()
        {
            var email = Api.Unique("grafik") + "@example.com";
            Api.Call(HttpMethod.Post, "/api/global/daftar", new { MemberKode = "DEMO", Nama = "Calon Grafik", Email = email, Password = "rahasia1", Telepon = "0812", Tipe = 1 });
            // The login name is the email joined to the member code with '#'; the o/ half below
            // builds its login the same way.
            var siswa = email + "#DEMO";
            Api.Login(siswa, "rahasia1");
            var nama = Api.Unique("Paket Grafik ");
            Toko.Milik(siswa, "Calon Grafik", Toko.Paket(nama));
            // With only this one scored try-out, its score and the average come out equal, which
            // is why both are asserted as 1 below.
            Toko.Kerjakan(siswa, Toko.Jadwal(nama), 2);

            var grafik = Api.Call(HttpMethod.Get, "/api/global/grafik", null, siswa)["data"];
            // Single throws unless each array holds exactly one entry; label, score and average
            // are joined with ':' so one assertion checks all three, and the label is the package
            // name prefixed with 'Ujian '.
            Assert.Equal("Ujian " + nama + ":1:1", (string)grafik["namaPaket"].Single() + ":" + (double)grafik["nilaiTryout"].Single() + ":" + (double)grafik["nilaiRataRata"].Single());
            var pelajaran = Api.Call(HttpMethod.Get, "/api/global/grafik-pelajaran", null, siswa)["data"];
            Assert.Equal("Ujian " + nama + ":1", (string)pelajaran["categories"].Single() + ":" + (double)pelajaran["series"].Single()["data"].Single());

            email = Api.Unique("grafik") + "@example.com";
            Api.Send(HttpMethod.Post, "/api/obsato/daftar", new { Nama = "Calon Obsato", Email = email, Password = "rahasia2", Tipe = 1 });
            Api.Send(HttpMethod.Post, "/api/obsato/konfirmasi", new { Token = DaftarTests.Pin(email) });
            siswa = email + "#MAX";
            Api.Login(siswa, "rahasia2");
            int jadwalUjianId;
            // PaketObsato returns the schedule id through the out parameter, so no Toko.Jadwal
            // lookup is needed on this storefront.
            Toko.MilikObsato(siswa, Toko.PaketObsato(nama, out jadwalUjianId));
            Toko.Kerjakan(siswa, jadwalUjianId, 2);

            grafik = Api.Call(HttpMethod.Get, "/api/obsato/grafik", null, siswa)["data"];
            Assert.Equal("Ujian " + nama + ":1:1", (string)grafik["namaPaket"].Single() + ":" + (double)grafik["nilaiTryout"].Single() + ":" + (double)grafik["nilaiRataRata"].Single());
        }
    }
}
