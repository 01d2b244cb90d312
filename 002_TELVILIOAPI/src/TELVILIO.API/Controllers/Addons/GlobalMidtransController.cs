/*
 * Re-checks a purchase's payment status against Midtrans and records the outcome through
 * `GlobalService`. The purchase is loaded by id for the current user. Only a Midtrans payment that
 * has an order transaction and is still in the `DiTerimaSementara` status is queried remotely. The
 * status code that comes back is passed to `MidtransNotification`, and the purchase is then read
 * again so the reply shows the updated status. Every outcome, including a missing record, is
 * answered with HTTP 200 and a message, and a body `StatusCode` of 200.
 */
using System.Configuration;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using TELVILIO.API.Custom;
using TELVILIO.Common;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Addon.Global;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Enum;
using TELVILIO.API.Handler;

namespace TELVILIO.API.Controllers.Addons
{
    [Authorize]
    [RoutePrefix("api/global/midtrans")]
    public class GlobalMidtransController : ApiController
    {
        [Route("sync-status/{id}")]
        [HttpPost]
        public async Task<IHttpActionResult> SyncMidtransStatus(int id)
        {
            var resp = new ApiResponse<PaketProgramBeliDTO>();
            // An id of 0 is rejected by throwing before any configuration or database access
            // happens.
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var connectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var connGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var service = new GlobalService(connectionString, connGlobal, "");
            var notificationService = new NotificationService();


            // A null result means no matching purchase and falls through to the reply at the end
            // of the method.
            var rslt = await service.GetPaketProgramBeliAsync(id, currentUser);
            if (rslt != null)
            {
                if (rslt.MetodeBayar == GlobalEnum.MetodeBayarEnum.MidTrans && rslt.OrderTransaction != null)
                {
                    // Only this status triggers a remote check; any other status is returned as
                    // stored, with a message naming that status.
                    if (rslt.StatusID == (int) GlobalDataStatusEnum.DiTerimaSementara)
                    {
                        var orderId = rslt.OrderTransaction;
                        var midtransRequest = await notificationService.MidtransStatusAsync(currentUser.MemberID, orderId);
                        // When the Midtrans call returns null, nothing is updated, but the
                        // purchase is still re-read and returned with no Midtrans response
                        // attached.
                        if (midtransRequest != null)
                        {
                            rslt.MidtransResponse = midtransRequest;
                            await service.MidtransNotification(new UpdatePaketProgramBeliDTO()
                            {
                                StatusCode = midtransRequest.StatusCode,
                                OrderId = orderId
                            });
                        }

                        // The re-read is needed because `MidtransNotification` changes the stored
                        // record, so `rslt` may still hold the old status.
                        var dts = await service.GetPaketProgramBeliAsync(id, currentUser);
                        resp.StatusCode = 200;
                        resp.Message = $"Pembelian sudah menjadi status {((GlobalDataStatusEnum)dts.StatusID).ToString()}";
                        // This carries the Midtrans response from the first read onto the fresh
                        // object, so the caller gets both the new status and the raw gateway
                        // reply.
                        dts.MidtransResponse = rslt.MidtransResponse;
                        resp.Data    = dts;
                        return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
                    }
                    else
                    {
                        resp.StatusCode = 200;
                        resp.Message = $"Pembelian sudah menjadi status {((GlobalDataStatusEnum)rslt.StatusID).ToString()}";
                        resp.Data = rslt;
                        return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
                    }
                }
                else
                {
                    resp.StatusCode = 200;
                    resp.Message    = "Bukan pembayaran melalui midtrans";
                    resp.Data       = rslt;
                    return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
                }
            }
            // `Data` is left unset here, so the caller tells "not found" apart from the other
            // cases only by the message.
            resp.StatusCode = 200;
            resp.Message    = "Data tidak ditemukan";
            return new IDEActionResult<ApiResponse<PaketProgramBeliDTO>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
