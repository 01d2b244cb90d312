/*
 * Exposes two actions on PaketPelajaran records for the signed-in member: updating one record, and
 * listing the choices for a given jadwalUjianID. Both read the caller through CustomAuthorize and
 * pass its MemberID to PaketPelajaranManager. The manager calls here are synchronous even though
 * the actions are declared async. The update runs inside an ambient TransactionScope and is
 * completed only when at least one row is reported changed.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    [RoutePrefix("api/paketpelajaran")]
    [Authorize]
    public class PaketPelajaranController : ApiController
    {
        private readonly PaketPelajaranManager paketPelajaranManager;

        public PaketPelajaranController()
        {
            paketPelajaranManager = new PaketPelajaranManager();
        }

        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketPelajaranDTO>))]
        public async Task<IHttpActionResult> Put(long id, [FromBody] PaketPelajaranDTO value)
        {
            ApiResponse<PaketPelajaranDTO> resp = new ApiResponse<PaketPelajaranDTO>();
            if (value == null)
            {
                throw new ApiException("Bad Request");
            }

            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // The lookup is filtered by the caller's MemberID, so a record of another member is
            // treated as missing and answered with 404.
            PaketPelajaranDTO item = paketPelajaranManager.GetById(id, currentUser.MemberID);
            if (item == null)
            {
                resp.StatusCode = 404;
                resp.Message = "Data Not Found";
                return new IDEActionResult<ApiResponse<PaketPelajaranDTO>>(Request, resp, HttpStatusCode.NotFound);
            }

            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                // The key comes from the stored item rather than from the body. The owner and
                // updater are forced to the caller.
                value.PaketPelajaranID = item.PaketPelajaranID;
                value.UpdatedBy = currentUser.UserID;
                value.MemberID = currentUser.MemberID;

                var x = paketPelajaranManager.Update(value);
                // An update count below 1 throws before Complete, so the scope is disposed
                // uncompleted.
                if (x < 1)
                {
                    throw new ApiException("No row affected");
                }
                scope.Complete();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";

            return new IDEActionResult<ApiResponse<PaketPelajaranDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Relative to the RoutePrefix, this resolves to
        /// api/paketpelajaran/pilihan-pelajaran/{jadwalUjianID}.
        /// </summary>
        [Route("pilihan-pelajaran/{jadwalUjianID}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPilihanPelajaran(int jadwalUjianID)
        {
            ApiResponse<List<PaketPelajaranDTO>> resp = new ApiResponse<List<PaketPelajaranDTO>>();
            CurrentUser currentUser = CustomAuthorize.GetCurrentUser(ActionContext);

            // The list is returned as the manager gives it, with no null or empty check; an empty
            // result still answers 200.
            var data = paketPelajaranManager.GetPilihan(jadwalUjianID, currentUser.MemberID);

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<List<PaketPelajaranDTO>>>(Request, resp, HttpStatusCode.OK);
        }
    }
}
