/*
 * Covers a student's own account and the support desk. The first test creates a student, signs in
 * with the password it expects for new students, completes the profile and changes the password,
 * checking the token endpoint before and after the change. The second test fills a student's
 * device slots and shows that one more device is refused and that another student is forbidden to
 * reset devices or the password. It then checks that the default caller's resets free a slot and
 * give the student a known password.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J02 my own account, J04 the support desk resets another user's password and devices
    public class UserTests
    {
        [Fact]
        public void AStudentCompletesItsProfileAndChangesItsPassword()
        {
            var username = Api.Unique("akun");
            // The login name is the username plus '#DEMO'; device logins below add a further '#hp'
            // suffix.
            var login = username + "#DEMO";
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = username, Nama = "Siswa Akun", CabangID = 1, KelasSesiID = 1, ProgramID = 1 });
            Api.Login(login, "telvilio123");
            Assert.Equal(username, (string)Api.Call(HttpMethod.Get, "/api/user/bybearer", user: login)["data"]["username"]);
            // The student was created with no phone or school, so the profile check is false until
            // the PUT below.
            Assert.False((bool)Api.Call(HttpMethod.Post, "/api/user/check-completed-profile", user: login)["data"]["result"]);

            Api.Call(HttpMethod.Put, "/api/user/profile", new { Nama = "Siswa Lengkap", Telepon = "0812", AsalSekolah = "SMA 1", AsalKelas = 12 }, login);
            Assert.True((bool)Api.Call(HttpMethod.Post, "/api/user/check-completed-profile", user: login)["data"]["result"]);
            // The second profile check is expected to stay false after the same update.
            Assert.False((bool)Api.Call(HttpMethod.Post, "/api/user/check-completed-profile2", user: login)["data"]["result"]);
            Assert.Equal("Siswa Lengkap", (string)Api.Call(HttpMethod.Get, "/api/siswa/username/" + username)["data"]["nama"]);

            var salah = Api.Call(HttpMethod.Put, "/api/user/change-password", new { PasswordLama = "salah", PasswordBaru = "rahasia9" }, login);
            Assert.Equal("Password lama salah", (string)salah["message"]);
            Api.Call(HttpMethod.Put, "/api/user/change-password", new { PasswordLama = "telvilio123", PasswordBaru = "rahasia9" }, login);
            // Once the password has changed, the old password gets 400 from the token endpoint and
            // the new one gets 200.
            Assert.Equal(HttpStatusCode.BadRequest, Api.Token(login, "telvilio123").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Api.Token(login, "rahasia9").StatusCode);
        }

        [Fact]
        public void TheSupportDeskFreesAStudentsDevicesAndResetsItsPassword()
        {
            var username = Api.Unique("hp");
            var login = username + "#DEMO";
            Api.Call(HttpMethod.Post, "/api/siswa", new { UserName = username, Nama = "Siswa Perangkat", CabangID = 1, KelasSesiID = 1, ProgramID = 1 });
            // The three device suffixes each get a token; the fourth device below is expected to
            // be refused with the maximum-device message.
            foreach (var hp in new[] { "#hp1", "#hp2", "#hp3" })
            {
                Assert.Equal(HttpStatusCode.OK, Api.Token(login + hp, "telvilio123").StatusCode);
            }
            var penuh = Api.Token(login + "#hp4", "telvilio123");
            Assert.Contains("Device yang terhubung sudah maksimal", penuh.Content.ReadAsStringAsync().Result);

            // The student's calls go through Send so that the raw 403 status can be checked.
            var siswa = Api.Login(Bahan.Siswa(out _), "telvilio123");   // a student resets no one else
            Assert.Equal(HttpStatusCode.Forbidden, Api.Send(HttpMethod.Put, "/api/user/reset-devices", new { Username = username }, siswa).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Api.Send(HttpMethod.Put, "/api/user/reset-password", new { UserName = username }, siswa).StatusCode);
            Api.Call(HttpMethod.Put, "/api/user/reset-devices", new { Username = username });
            Assert.Equal(HttpStatusCode.OK, Api.Token(login + "#hp4", "telvilio123").StatusCode);

            // After the reset, the student signs in with 123456 instead of telvilio123.
            Api.Call(HttpMethod.Put, "/api/user/reset-password", new { UserName = username });
            Assert.Equal(HttpStatusCode.OK, Api.Token(login, "123456").StatusCode);
        }
    }
}
