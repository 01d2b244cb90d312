/*
 * Serves the authenticated caller's dashboard. Its one GET action reads the current user from the
 * action context and asks the manager for that member's dashboard data. It returns the data inside
 * a 200 response envelope.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [Authorize]
    public class DashboardController : ApiController
    {
        private readonly DashboardManager dashboardManager;
        public DashboardController()
        {
            dashboardManager = new DashboardManager();
        }

        [HttpGet]
        [ResponseType(typeof(ApiResponse<DashboardDTO>))]
        public async Task<IHttpActionResult> Get()
        {
            var resp = new ApiResponse<DashboardDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The member ID is the only caller-specific value passed in. The user ID and role code
            // are not used here.
            var data = dashboardManager.GetAll(currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<DashboardDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
