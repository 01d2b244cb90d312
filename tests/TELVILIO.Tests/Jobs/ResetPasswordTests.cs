/*
 * Asks for a password reset for a new buyer, finds the WhatsApp message that carries the reset
 * link, and confirms that the program accepts the token taken from that link. The message is found
 * by the buyer's name, so other messages in the same channel do not interfere.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J03 forgotten password: the WhatsApp gateway (stand-in) receives the reset link, whose token the program accepts
    public class ResetPasswordTests
    {
        [Fact]
        public void TheResetLinkGoesByWhatsappAndItsTokenIsValid()
        {
            var pembeli = new Pembeli();
            // The request has no login. Only the status code is checked, so Api.Send is used
            // instead of Api.Call.
            var response = Api.Send(HttpMethod.Post, "/api/user/reset-password", new { Username = pembeli.UserName, MemberCode = "DEMO" });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // Single fails if no message, or more than one message, names this buyer.
            var pesan = Pembeli.StandIn(HttpMethod.Get, "/_test/messages?channel=whatsapp").Single(m => ((string)m["message"]).Contains(pembeli.Nama));
            Assert.Equal("+6281234567890", (string)pesan["to"]);
            Assert.Equal("raltevia-standin-key", (string)pesan["authorization"]);
            // The pattern is anchored at both ends, so the whole message must match. Group 1
            // captures everything after "/reset/", which is the token.
            var link = Regex.Match((string)pesan["message"], "^Halo " + pembeli.Nama + ", klik link ini untuk reset password kamu http://127.0.0.1:8080/reset/(.+)$");
            // On a mismatch, the message text is shown as the failure reason.
            Assert.True(link.Success, (string)pesan["message"]);

            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Post, "/api/user/check-token-reset", new { Token = link.Groups[1].Value, MemberCode = "DEMO" }).StatusCode);
        }
    }
}
