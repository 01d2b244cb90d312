/*
 * Serves HTTP endpoints for JadwalUjian records, and every action scopes its manager calls by the
 * caller's MemberID from CustomAuthorize.GetCurrentUser. Four list actions share GetJadwalUjian,
 * which builds one predicate from the caller's role, the Jenis include and exclude lists and the
 * request Filters, then asks JadwalUjianManager for a single page plus totals. Single-record
 * actions validate the id or body, then read or write through the manager. After Put or Delete
 * succeeds, DeleleteCacheUjian removes the cached ujian and pembahasan entries from Redis or from
 * CacheService, as app settings choose.
 */
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using Microsoft.Owin.Security.OAuth;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
	/// <summary>
	/// Every action needs an authenticated caller, because each one reads the current user from the
	/// action context.
	/// </summary>
	[Authorize]
	public class JadwalUjianController : ApiController
	{
		private readonly JadwalUjianManager jadwalUjianManager;
		private readonly JadwalUjianAbsensiManager jadwalUjianAbensiManager;
		private readonly CabangManager cabangManager;
		private readonly SiswaManager siswaManager;
		private readonly CacheService cacheService;
		private readonly RedisService redisService;
		/// <summary>
		/// The constructor creates every manager and service directly, so each controller instance
		/// owns its own set.
		/// </summary>
		public JadwalUjianController()
		{
			this.jadwalUjianManager = new JadwalUjianManager();
			this.jadwalUjianAbensiManager = new JadwalUjianAbsensiManager();
			this.cabangManager = new CabangManager();
			this.cacheService = new CacheService();
			this.siswaManager = new SiswaManager();
			this.redisService = new RedisService();
		}

		/// <summary>
		/// Builds the predicate one step at a time, runs one paged query, and wraps the records
		/// with paging values and both totals.
		/// </summary>
		private async Task<IHttpActionResult> GetJadwalUjian(JadwalUjianRequest value, bool incAbsensi = false)
		{
			var resp = new ApiResponse<ApiResponseList<JadwalUjianDTO>>();

			Expression<Func<JadwalUjianDTO, bool>> expressions = null;
			// Starting from an always-true lambda gives each conditional And something to extend.
			// With no role match and no filters, the predicate lets every row through.
			expressions = x => true;
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			// Role codes "C", "S" and "P" each add one narrowing clause, and any other role code
			// adds none.
			if (currentUser.RoleCode == "C")
			{
				var cabang = this.cabangManager.GetByUserId(currentUser.UserID, currentUser.MemberID);
				expressions = expressions.And(x => x.CabangID == cabang.CabangID);
			}
			else if (currentUser.RoleCode == "S")
			{
				// A missing SiswaID becomes 0 through GetValueOrDefault before the lookup.
				var siswa = this.siswaManager.GetById(currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);
				expressions = expressions.And(x => x.KelasSesiID == siswa.KelasSesiID);
			}
			else if (currentUser.RoleCode == "P")
			{
				expressions = expressions.And(x => x.PengajarID == currentUser.PengajarID);
			}
			if (value.JenisIds != null && value.JenisIds.Count > 0)
			{
				// A null Jenis is compared as 0, so JenisIds [0, 10] matches rows whose Jenis is
				// null or 10.
				expressions = expressions.And(x => value.JenisIds.Contains(x.Jenis ?? 0));
			}
			if (value.KecualiJenisIds != null && value.KecualiJenisIds.Count > 0)
			{
				// With the same null-to-0 rule, excluding 0 also drops rows that have no Jenis.
				expressions = expressions.And(x => !value.KecualiJenisIds.Contains(x.Jenis ?? 0));
			}
			// A null result means the Filters added nothing, and the predicate stays as it is.
			var extendedExpresions = ExpressionExtension.ToExpression<JadwalUjianDTO>(value.Filters);
			if (extendedExpresions != null)
				expressions = expressions.And(extendedExpresions);

			var TotalRecords = 0;
			var TotalRecordsFiltered = 0;
			// The sort text joins column and direction with a space, for example "Tanggal desc".
			// Both totals come back through out parameters.
			var queryResult = jadwalUjianManager.GetByKeyword(
				expressions,
				value.SortCol + " " + value.SortDir,
				value.Skip,
				value.PageSize,
				value.Keyword,
				currentUser.MemberID, out TotalRecords,
				out TotalRecordsFiltered);
			// Only the withAbsensi route passes true here, so only that route applies the absensi
			// mapping to the page.
			if (incAbsensi)
			{
				queryResult = this.jadwalUjianManager.MapJadwalUjianAbsensi(queryResult, 7, currentUser: currentUser);
			}

			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			resp.Data = new ApiResponseList<JadwalUjianDTO>
			{
				Records = queryResult,
				PageIndex = value?.PageIndex ?? 0,
				PageSize = value?.PageSize ?? 0,
				TotalRecords = TotalRecords,
				TotalRecordsFiltered = TotalRecordsFiltered
			};
			return new IDEActionResult<ApiResponse<ApiResponseList<JadwalUjianDTO>>>(this.Request, resp, HttpStatusCode.OK);
		}
		/// <summary>
		/// Same query as the POST routes, but the request binds from the query string.
		/// </summary>
		[HttpGet]
		[ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
		public async Task<IHttpActionResult> Get([FromUri] JadwalUjianRequest value)
		{
			var result = await this.GetJadwalUjian(value);
			return result;
		}

		/// <summary>
		/// Reads the request from the JSON body and runs the same logic as Get.
		/// </summary>
		[Route("api/jadwalUjian/get")]
		[HttpPost]
		[ResponseType(typeof(ApiResponse<SiswaDTO>))]
		public async Task<IHttpActionResult> GetByMethodPost([FromBody] JadwalUjianRequest value)
		{
			var result = await this.GetJadwalUjian(value);
			return result;
		}

		/// <summary>
		/// Same as the body-bound list, plus MapJadwalUjianAbsensi on the returned page.
		/// </summary>
		[Route("api/jadwalUjian/get/withAbsensi")]
		[HttpPost]
		[ResponseType(typeof(ApiResponse<SiswaDTO>))]
		public async Task<IHttpActionResult> GetByMethodWithAbsensi([FromBody] JadwalUjianRequest value)
		{
			var result = await this.GetJadwalUjian(value, true);
			return result;
		}

		[Route("api/jadwalUjian/get-latihan")]
		[HttpPost]
		[ResponseType(typeof(ApiResponse<SiswaDTO>))]
		public async Task<IHttpActionResult> GetLatihan([FromBody] JadwalUjianRequest value)
		{
			// The jenis == "10" filter goes into the caller's Filters list, so Filters must be
			// present in the body. The filter is ANDed with any JenisIds or KecualiJenisIds
			// clauses.
			value.Filters.Add(new ApiRequestFilter {
				Field = "jenis",
				Operator = "==",
				Value = "10",
			});
			var result = await this.GetJadwalUjian(value);

			return result;
		}

		[Route("~/api/jadwalUjian/{id}")]
		[HttpGet]
		[ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
		public async Task<IHttpActionResult> GetById(int id)
		{
			var resp = new ApiResponse<JadwalUjianDTO>();
			// Id 0 is rejected before any database lookup.
			if (id == 0)
			{
				throw new ApiException("Bad Request");
			}
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			var existingData = this.jadwalUjianManager.GetById(id, currentUser.MemberID);
			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			resp.Data = existingData;
			return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(this.Request, resp, HttpStatusCode.OK);
		}

		[HttpPost]
		[ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
		public async Task<IHttpActionResult> Post([FromBody] JadwalUjianDTO value)
		{
			var resp = new ApiResponse<JadwalUjianDTO>();
			// A missing body is rejected before any field is touched.
			if (value is null)
			{
				throw new ApiException("Bad Request");
			}
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			// Audit fields and MemberID come from the caller, so values sent in the body are
			// overwritten.
			value.CreatedBy = currentUser.UserID;
			value.UpdatedBy = currentUser.UserID;
			value.MemberID = currentUser.MemberID;

			// Create returns an affected-row count, and anything below 1 is raised as an error.
			var affectedRow = this.jadwalUjianManager.Create(value);
			if (affectedRow < 1)
			{
				throw new ApiException("No row affected");
			}

			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";

			return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(this.Request, resp, HttpStatusCode.OK);
		}

		[HttpPut]
		[ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
		public async Task<IHttpActionResult> Put(int id, [FromBody] JadwalUjianDTO value)
		{
			var resp = new ApiResponse<JadwalUjianDTO>();
			if (value is null)
			{
				throw new ApiException("Bad Request");
			}
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			// Looks up the record by the caller's MemberID and returns a 404 response when no
			// record comes back.
			var existingData = this.jadwalUjianManager.GetById(id, currentUser.MemberID);
			if (existingData == null)
			{
				resp.StatusCode = (int)HttpStatusCode.NotFound;
				resp.Message = "Data Not Found";
				return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(this.Request, resp, HttpStatusCode.NotFound);
			}
			// The id is taken from the stored record, not from the body, and CreatedBy is left as
			// the client sent it.
			value.JadwalUjianID = existingData.JadwalUjianID;
			value.UpdatedBy = currentUser.UserID;
			value.MemberID = currentUser.MemberID;
			var affectedRow = this.jadwalUjianManager.Update(value);
			if (affectedRow < 1)
			{
				throw new ApiException("No row affected");
			}

			// The cache is cleared only after the update has counted at least one row.
			DeleleteCacheUjian(value.JadwalUjianID, currentUser.MemberID);

			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(this.Request, resp, HttpStatusCode.OK);
		}

		[HttpDelete]
		[ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
		public async Task<IHttpActionResult> Delete(int id)
		{
			var resp = new ApiResponse<JadwalUjianDTO>();
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			var existingData = this.jadwalUjianManager.GetById(id, currentUser.MemberID);
			if (existingData == null)
			{
				resp.StatusCode = (int)HttpStatusCode.NotFound;
				resp.Message = "Data Not Found";
				return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(this.Request, resp, HttpStatusCode.NotFound);
			}
			// Delete only marks the record, and the count from Save decides success.
			jadwalUjianManager.Delete(id);
			var affectedRow = jadwalUjianManager.Save();
			if (affectedRow < 1)
			{
				throw new ApiException("No row affected");
			}

			// Cached entries for the removed record are evicted after the save succeeds.
			DeleleteCacheUjian(id, currentUser.MemberID);

			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(this.Request, resp, HttpStatusCode.OK);
		}

		[Route("~/api/jadwalUjian/validateToken/{id}")]
		[HttpPost]
		[ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
		public async Task<IHttpActionResult> ValidateToken(int id, [FromBody] JadwalUjianDTO value)
		{
			var resp = new ApiResponse<JadwalUjianDTO>();
			if (id == 0)
			{
				throw new ApiException("Bad Request");
			}
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			var existingData = this.jadwalUjianManager.GetById(id, currentUser.MemberID);

			// A blank stored token lets any value through. Otherwise the submitted token must
			// match exactly and case-sensitively, or "Token Salah" is thrown.
			if (!string.IsNullOrWhiteSpace(existingData.Token) && existingData.Token != value.Token)
			{
				throw new ApiException("Token Salah");
			}

			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			resp.Data = existingData;
			return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(this.Request, resp, HttpStatusCode.OK);
		}

		[Route("~/api/jadwalUjian/info/{id}")]
		[HttpGet]
		public async Task<IHttpActionResult> GetInfoById(int id)
		{
			var resp = new ApiResponse<JadwalUjianInfoDto>();
			// Unlike GetById, id 0 returns a message in the response body instead of throwing.
			if (id == 0)
			{
				resp.StatusCode = (int)HttpStatusCode.InternalServerError;
				resp.Message = "Parameter id salah.";
				return new IDEActionResult<ApiResponse<JadwalUjianInfoDto>>(this.Request, resp, HttpStatusCode.OK);
			}
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			var existingData = this.jadwalUjianManager.GetInfoById(id, currentUser.MemberID);

			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			resp.Data = existingData;
			return new IDEActionResult<ApiResponse<JadwalUjianInfoDto>>(this.Request, resp, HttpStatusCode.OK);
		}

		[Route("~/api/jadwalUjian/sesi-tka")]
		[HttpGet]
		public async Task<IHttpActionResult> GetJadwalUjianSesi()
		{
			var resp = new ApiResponse<List<JadwalUjianSesiDTO>>();
			var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);
			// A missing SiswaID is sent as 0. This is the only awaited manager call in the
			// controller.
			var data = await this.jadwalUjianAbensiManager.GetJadwalUjianTkaGroupBySesi(currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);

			resp.StatusCode = (int)HttpStatusCode.OK;
			resp.Message = "Success";
			resp.Data = data;
			return new IDEActionResult<ApiResponse<List<JadwalUjianSesiDTO>>>(this.Request, resp, HttpStatusCode.OK);
		}

		/// <summary>
		/// Reads both settings on every call. Convert.ToBoolean turns a missing key into false and
		/// throws FormatException on non-boolean text.
		/// </summary>
		private void DeleleteCacheUjian(int jadwalUjianID, int memberID)
		{
			bool enableCache = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingCacheForUjian"]);
			bool usingRedis = Convert.ToBoolean(ConfigurationManager.AppSettings["UsingRedis"]);

			// When both settings are true, Redis is used and the other service is skipped. Each
			// branch removes both the ujian and the pembahasan entries.
			if (usingRedis)
			{
				redisService.DeleleteCacheUjian(jadwalUjianID, memberID);
				redisService.DeleleteCachePembahasan(jadwalUjianID, memberID);
			}
			else if (enableCache)
			{
				cacheService.DeleleteCacheUjian(jadwalUjianID, memberID);
				cacheService.DeleleteCachePembahasan(jadwalUjianID, memberID);
			}
		}
	}
}
