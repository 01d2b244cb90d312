/*
 * Tests tenant settings and bank accounts through the API, with a small Redis helper that checks
 * the cache side. The first test seeds the Info:DEMO key and updates the settings record with a
 * fresh app config and follower count. It reads both values back and expects the key to be gone.
 * The second adds a bank account to settings record 1, finds it in the bank list and in the
 * settings, and checks that a delete by admin#MAX leaves it while a delete by the default caller
 * removes it.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J18 tenant settings and app config (PUT clears the Redis key Info:{memberKode}), J19 bank accounts for manual transfer
    public class PengaturanTests
    {
        /// <summary>
        /// Sends one inline Redis command over a new TCP connection to the local server and returns
        /// the first reply, trimmed of its CRLF; the 64-byte buffer holds the short replies used
        /// here, such as EXISTS answering ':1' or ':0'.
        /// </summary>
        private static string Redis(string command)
        {
            using (var tcp = new TcpClient("127.0.0.1", 6379))
            {
                var stream = tcp.GetStream();
                var bytes = Encoding.ASCII.GetBytes(command + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
                var buffer = new byte[64];
                return Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)).Trim();
            }
        }

        [Fact]
        public void SettingsAreUpdatedTheAppConfigFollowsAndTheCachedInfoIsCleared()
        {
            // Seeding the key first gives the later EXISTS check meaning: a ':0' can then only
            // come from the settings PUT clearing it.
            Redis("SET Info:DEMO lama");
            int id = (int)Api.Call(HttpMethod.Get, "/api/pengaturan?PageIndex=1&PageSize=5")["data"]["records"].Single()["pengaturanID"];
            var tema = Api.Unique("tema");
            // AppConfig is a JSON string; a tema value such as tema123 is expected back as
            // data.tema from the appconfig endpoint.
            Api.Call(HttpMethod.Put, "/api/pengaturan?id=" + id, new { PengaturanID = id, Nama = "Demo", DefaultPassword = "123456", MaksimalDevice = 3, AppConfig = "{\"tema\":\"" + tema + "\"}", FollowerInstagram = 120 });

            Assert.Equal(tema, (string)Api.Call(HttpMethod.Get, "/api/pengaturan/appconfig")["data"]["tema"]);
            Assert.Equal(120, (int)Api.Call(HttpMethod.Get, "/api/pengaturan/" + id)["data"]["followerInstagram"]);
            Assert.Equal(":0", Redis("EXISTS Info:DEMO"));
        }

        [Fact]
        public void ABankAccountIsAddedListedWithTheSettingsAndDeleted()
        {
            int pengaturanId = (int)Api.Call(HttpMethod.Get, "/api/pengaturan/1")["data"]["pengaturanID"];
            // The account number is the lookup key for every later check in this test.
            var rekening = Api.Unique("900");
            Api.Call(HttpMethod.Post, "/api/pengaturanbank", new { PengaturanID = pengaturanId, BankID = 3, NomorRekening = rekening, AtasNama = "PT Demo" });
            var bank = Api.Call(HttpMethod.Get, "/api/PengaturanBank/pengaturan")["data"].Single(b => (string)b["nomorRekening"] == rekening);
            // BankID 3 is expected to resolve to the bank name Mandiri.
            Assert.Equal("Mandiri", (string)bank["bankNama"]);
            Assert.Contains(Api.Call(HttpMethod.Get, "/api/pengaturan/1")["data"]["pengaturanBanks"], b => (string)b["nomorRekening"] == rekening);

            Api.Call(HttpMethod.Delete, "/api/pengaturanbank/" + (int)bank["pengaturanBankID"], null, "admin#MAX");   // not another member's
            Assert.Contains(Api.Call(HttpMethod.Get, "/api/PengaturanBank/pengaturan")["data"], b => (string)b["nomorRekening"] == rekening);
            // The same delete without a user argument runs as the default caller and this time
            // removes the account.
            Api.Call(HttpMethod.Delete, "/api/pengaturanbank/" + (int)bank["pengaturanBankID"]);
            Assert.DoesNotContain(Api.Call(HttpMethod.Get, "/api/PengaturanBank/pengaturan")["data"], b => (string)b["nomorRekening"] == rekening);
        }
    }
}
