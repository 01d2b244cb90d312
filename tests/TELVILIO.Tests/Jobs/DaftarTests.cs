using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J05 self-registration on the storefront: the PIN is e-mailed (utility app stand-in); confirming it makes the student, who logs in with the e-mail.
    // The Global storefront (g/daftarwithconfirm, member DEMO) and the Obsato one (o/daftar, member MAX) keep their registrations in different databases.
    public class DaftarTests
    {
        /// <summary>
        /// Reads the one e-mail sent to this address and takes the six digits between '&gt;' and
        /// '&lt;' as the PIN. Single throws if no e-mail or several were sent.
        /// </summary>
        public static string Pin(string email) => Regex.Match((string)Pembeli.StandIn(HttpMethod.Get, "/_test/messages?channel=email&to=" + email).Single()["message"], @">(\d{6})<").Groups[1].Value;

        [Fact]
        public void RegistrantConfirmsThePinAndLogsIn()
        {
            var email = Api.Unique("daftar") + "@example.com";
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Post, "/api/global/daftarwithconfirm", new { MemberKode = "DEMO", Nama = "Calon Siswa", Email = email, Password = "rahasia1", Telepon = "0812" }).StatusCode);
            // Before the PIN is confirmed, the account must not be able to log in.
            Assert.NotEqual(HttpStatusCode.OK, Api.Token(email + "#DEMO", "rahasia1").StatusCode);
            // The PIN confirms the DEMO registration under member id 1, and the confirmed account
            // logs in as a student ("S").
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Post, "/api/global/konfirmasi", new { Token = Pin(email), MemberID = 1 }).StatusCode);
            Assert.Equal("S", (string)Newtonsoft.Json.Linq.JObject.Parse(Api.Token(email + "#DEMO", "rahasia1").Content.ReadAsStringAsync().Result)["roleCode"]);

            email = Api.Unique("obsato") + "@example.com";
            // The Obsato registration takes no member code, yet the account logs in under MAX.
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Post, "/api/obsato/daftar", new { Nama = "Calon Obsato", Email = email, Password = "rahasia2" }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Post, "/api/obsato/konfirmasi", new { Token = Pin(email) }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Api.Token(email + "#MAX", "rahasia2").StatusCode);
        }
    }
}
