/*
 * Serves JadwalKelas records to authenticated callers over Web API. Each action resolves the
 * current user through CustomAuthorize, passes that user's MemberID or the user itself to
 * JadwalKelasManager, and wraps the outcome in an ApiResponse returned via IDEActionResult.
 * Listing narrows a base predicate by role before the manager pages the rows. Post, Put and Delete
 * run their write inside a TransactionScope and throw ApiException when fewer than one row is
 * affected. Put and Delete first look the record up under the caller's MemberID and answer 404
 * when that returns null.
 */
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
	[Authorize]
	public class JadwalKelasController : ApiController
	{
		private readonly JadwalKelasManager jadwalKelasManager;
		private readonly CabangManager cabangManager;
		private readonly SiswaManager siswaManager;
		/// <summary>
		/// Each controller instance builds its own three managers here, so none of them is shared
		/// between requests through this class.
		/// </summary>
		public JadwalKelasController()
		{
			jadwalKelasManager = new JadwalKelasManager();
			cabangManager = new CabangManager();
			siswaManager = new SiswaManager();
		}

		[HttpGet]
		[ResponseType(typeof(ApiResponse<JadwalKelasDTO>))]
		public async Task<IHttpActionResult> Get([FromUri] ApiRequestList value)
		{
			var resp = new ApiResponse<ApiResponseList<JadwalKelasDTO>>();
			// Matches every row with a positive JadwalKelasID, giving a starting expression that
			// the role filters below can be combined onto with And.
			System.Linq.Expressions.Expression<Func<JadwalKelasDTO, bool>> q = c => c.JadwalKelasID > 0;
			var user = ((CurrentUser)CustomAuthorize.GetCurrentUser(ActionContext));
			// Role "C" restricts results to the CabangID found for this user, and role "S"
			// restricts them to the student's KelasSesiID. Any other role code keeps only the base
			// predicate.
			if (user.RoleCode == "C")
			{
				var cabang = cabangManager.GetByUserId(user.UserID, user.MemberID);
				q = q.And(x => x.CabangID == cabang.CabangID);
			}
			else if (user.RoleCode == "S")
			{
				// A null SiswaID is looked up as 0.
				var siswa = siswaManager.GetById(user.SiswaID ?? 0, user.MemberID);
				q = q.And(x => x.KelasSesiID == siswa.KelasSesiID);
			}
			var recordsTotal = 0;
			var recordsFiltered = 0;
			// The sort text joins column and direction with a space, so a null request yields " ".
			// Skip and PageSize fall back to 0. Both totals come back through the out parameters.
			var response = jadwalKelasManager.GetByKeyword(q, value?.SortCol + " " + value?.SortDir, value?.Skip ?? 0, value?.PageSize ?? 0, user.MemberID, out recordsTotal, out recordsFiltered);
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			resp.Data = new ApiResponseList<JadwalKelasDTO>()
			{
				Records = response,
				PageIndex = value?.PageIndex ?? 0,
				PageSize = value?.PageSize ?? 0,
				TotalRecords = recordsTotal,
				TotalRecordsFiltered = recordsFiltered
			};
			return new IDEActionResult<ApiResponse<ApiResponseList<JadwalKelasDTO>>>(Request, resp, System.Net.HttpStatusCode.OK);
		}

		[Route("~/api/jadwalKelas/{id}")]
		[HttpGet]
		[ResponseType(typeof(ApiResponse<JadwalKelasDTO>))]
		public async Task<IHttpActionResult> GetById(long id)
		{
			var resp = new ApiResponse<JadwalKelasDTO>();
			// Only an id of exactly 0 is rejected here; negative ids still reach the manager.
			if (id == 0)
			{
				throw new ApiException("Bad Request");
			}

			var user = ((CurrentUser)CustomAuthorize.GetCurrentUser(ActionContext));
			var response = jadwalKelasManager.GetById(id, user.MemberID);
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			resp.Data = response;
			return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.OK);
		}

		[HttpPost]
		[ResponseType(typeof(ApiResponse<JadwalKelasDTO>))]
		public async Task<IHttpActionResult> Post([FromBody] JadwalKelasDTO value)
		{
			var resp = new ApiResponse<JadwalKelasDTO>();
			if (value == null)
			{
				throw new ApiException("Bad Request");
			}

			// Async flow is enabled so the ambient transaction follows any awaits. Complete runs
			// only after the row check, so a thrown ApiException disposes the scope uncommitted.
			using (var trans = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
			{
				var user = ((CurrentUser)CustomAuthorize.GetCurrentUser(ActionContext));
				// Audit fields and MemberID always come from the caller, overwriting whatever the
				// body supplied.
				value.CreatedBy = user.UserID;
				value.UpdatedBy = user.UserID;
				value.MemberID = user.MemberID;
				var result = jadwalKelasManager.Create(value);
				if (result < 1)
				{
					throw new ApiException("No row affected");
				}
				trans.Complete();
			}
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.OK);
		}

		[Route("~/api/jadwalKelas/multiple")]
		[HttpPost]
		[ResponseType(typeof(ApiResponse<JadwalKelasDTO>))]
		public async Task<IHttpActionResult> PostMultiple([FromBody] List<JadwalKelasDTO> values)
		{
			var resp = new ApiResponse<JadwalKelasDTO>();
			if (values == null)
			{
				throw new ApiException("Bad Request");
			}
			var user = (CurrentUser)CustomAuthorize.GetCurrentUser(ActionContext);
			// Unlike Post, no TransactionScope is opened here. An empty list is passed on, and
			// success depends solely on the count the manager returns.
			var result = await jadwalKelasManager.CreateMultipleAsync(values, user);
			if (result < 1)
			{
				throw new ApiException("No row affected");
			}
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.OK);
		}

		[Route("~/api/jadwalKelas/absensi")]
		[HttpPost]
		[ResponseType(typeof(ApiResponse<JadwalKelasDTO>))]
		public async Task<IHttpActionResult> PostAbsensi([FromBody] JadwalKelasDTO value)
		{
			var resp = new ApiResponse<JadwalKelasDTO>();
			if (value == null)
			{
				throw new ApiException("Bad Request");
			}
			var user = ((CurrentUser)CustomAuthorize.GetCurrentUser(ActionContext));
			// CreatedBy is left untouched, and the user id is also handed to PostAbsensi as its
			// own argument.
			value.UpdatedBy = user.UserID;
			value.MemberID = user.MemberID;
			var result = jadwalKelasManager.PostAbsensi(value, user.UserID);
			if (result < 1)
			{
				throw new ApiException("No row affected");
			}
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.OK);
		}

		[HttpPut]
		[ResponseType(typeof(ApiResponse<JadwalKelasDTO>))]
		public async Task<IHttpActionResult> Put(long id, [FromBody] JadwalKelasDTO value)
		{
			var resp = new ApiResponse<JadwalKelasDTO>();
			if (value == null)
			{
				throw new ApiException("Bad Request");
			}
			var user = ((CurrentUser)CustomAuthorize.GetCurrentUser(ActionContext));
			// The lookup is scoped by the caller's MemberID, so a null result yields the 404
			// response below before any write is attempted.
			var checkDb = jadwalKelasManager.GetById(id, user.MemberID);
			if (checkDb == null)
			{
				resp.StatusCode = (int)HttpStatusCode.NotFound;
				resp.Message = "Data Not Found";
				return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.NotFound);
			}
			using (var trans = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
			{
				// The stored record's id replaces any id in the body, so the update always targets
				// the row found above.
				value.JadwalKelasID = checkDb.JadwalKelasID;
				value.UpdatedBy = user.UserID;
				value.MemberID = user.MemberID;
				var result = jadwalKelasManager.Update(value);
				if (result < 1)
				{
					throw new ApiException("No row affected");
				}
				trans.Complete();
			}
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.OK);
		}

		[HttpDelete]
		[ResponseType(typeof(ApiResponse<JadwalKelasDTO>))]
		public async Task<IHttpActionResult> Delete(long id)
		{
			var resp = new ApiResponse<JadwalKelasDTO>();
			var user = ((CurrentUser)CustomAuthorize.GetCurrentUser(ActionContext));
			var checkDb = jadwalKelasManager.GetById(id, user.MemberID);
			if (checkDb == null)
			{
				resp.StatusCode = (int)HttpStatusCode.NotFound;
				resp.Message = "Data Not Found";
				return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.NotFound);
			}
			using (var trans = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
			{
				// Delete takes only the id; the MemberID scoping comes from the earlier GetById.
				// The row count returned by Save decides whether the transaction is completed.
				jadwalKelasManager.Delete(id);
				var result = jadwalKelasManager.Save();
				if (result < 1)
				{
					throw new ApiException("No row affected");
				}
				trans.Complete();
			}
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			return new IDEActionResult<ApiResponse<JadwalKelasDTO>>(Request, resp, System.Net.HttpStatusCode.OK);
		}
	}
}
