/*
 * Exercises the token endpoint and the request pipeline. A valid seeded login yields a bearer
 * token carrying the user name and role code. Each bad credential yields HTTP 400 invalid_grant
 * with its own message. Protected routes reject a missing or altered token, while /metrics records
 * the calls.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J01 log in, J74 the request pipeline (bearer validation, /metrics)
    public class LoginTests
    {
        [Fact]
        public void SeededAdministratorGetsABearerTokenWithItsSessionFields()
        {
            var response = Api.Token("admin#DEMO", "admin123");
            var body = JObject.Parse(response.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The third argument ignores case, so both "bearer" and "Bearer" pass.
            Assert.Equal("bearer", (string)body["token_type"], true);
            Assert.Equal("admin", (string)body["userName"]);
            Assert.Equal("A", (string)body["roleCode"]);
        }

        /// <summary>
        /// The member suffix after '#' is checked: an unknown member gets its own message, while a
        /// name with no suffix gets the same message as a wrong password.
        /// </summary>
        [Theory]
        [InlineData("admin#DEMO", "salah", "Username atau password kamu salah !")]
        [InlineData("admin#TIDAKADA", "admin123", "Member tidak ditemukan !")]
        [InlineData("admin", "admin123", "Username atau password kamu salah !")]
        public void WrongCredentialsAnswerInvalidGrantWithTheCodesMessage(string username, string password, string message)
        {
            var response = Api.Token(username, password);
            var body = JObject.Parse(response.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("invalid_grant", (string)body["error"]);
            Assert.Equal(message, (string)body["error_description"]);
        }

        [Fact]
        public void AuthorizeRoutesNeedAValidTokenAndMetricsCountTheCalls()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Send(HttpMethod.Get, "/api/cabang").StatusCode);
            // Appending one character spoils the signature, so the token must be refused with 401
            // rather than accepted.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Send(HttpMethod.Get, "/api/cabang", token: Api.Login() + "x").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Get, "/api/cabang?PageIndex=1&PageSize=5", token: Api.Login()).StatusCode);

            var metrics = Api.Send(HttpMethod.Get, "/metrics").Content.ReadAsStringAsync().Result;
            Assert.Contains("http_requests_total{method=\"GET\",endpoint=\"/api/cabang\"}", metrics);
        }
    }
}
