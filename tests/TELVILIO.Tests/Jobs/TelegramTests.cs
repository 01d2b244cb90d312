/*
 * Sends a uniquely worded Telegram message for member DEMO and finds it, with its recipient and
 * token, among the messages received on the telegram channel.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace TELVILIO.Tests.Jobs
{
    // J72 a test Telegram message to a member through the utility app (stand-in)
    public class TelegramTests
    {
        [Fact]
        public void TheUtilityAppReceivesTheMessageForTheMember()
        {
            var message = Api.Unique("Pesan uji ");
            // The message contains a space, so it is escaped for the query string.
            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Get, "/api/test/telegram?memberKode=DEMO&message=" + System.Uri.EscapeDataString(message), token: Api.Login()).StatusCode);

            // The exact unique text picks out this run's message, and Single fails if it is
            // missing or duplicated.
            var pesan = Pembeli.StandIn(HttpMethod.Get, "/_test/messages?channel=telegram").Single(m => (string)m["message"] == message);
            // The recipient is the member code itself.
            Assert.Equal("DEMO", (string)pesan["to"]);
            Assert.Equal("telegram-standin-token", (string)pesan["token"]);
        }
    }
}
