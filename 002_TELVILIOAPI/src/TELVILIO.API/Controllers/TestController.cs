/*
 * Offers an authenticated GET that sends a test Telegram message to a member code through
 * NotificationService.
 */
using TELVILIO.API.Handler;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace TELVILIO.API.Controllers
{
    public class TestController : ApiController
    {
        private readonly NotificationService notificationService;

        public TestController()
        {
            notificationService = new NotificationService();
        }

        [Authorize]
        [Route("~/api/test/telegram")]
        [HttpGet]
        public async Task<IHttpActionResult> SendTest([FromUri] string memberKode, [FromUri] string message)
        {
            // The service result is awaited but not used, and the response always has status 200
            // with a null body.
            var resp = await notificationService.TelegramSendMemberAsync(memberKode, message, null);
            return new IDEActionResult<ApiResponse<string>>(Request, null, HttpStatusCode.OK);
        }
    }
}
