/*
 * Serves authenticated HTTP endpoints for a student's tryouts. They list owned tryout packages
 * (directly or through a Redis cache) and list the packages and discussion items inside one
 * tryout. They also return scored results, cancel a purchase, and save or read the university and
 * major choices tied to a tryout. The controller has no fields, so each action reads its
 * connection strings from configuration and builds its own services, connections and response.
 * Most actions identify the caller through CustomAuthorize.GetCurrentUser and either hand work to
 * GlobalService and the manager classes or query SQL Server directly through Dapper, while BUMN
 * result scoring is computed here by private helpers.
 */
using Dapper;
using TELVILIO.Addon.Global;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.API.Custom;
using TELVILIO.API.Handler;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers.Addons
{
    /// <summary>
    /// Every route sits under api/global/tryoutku and needs an authenticated caller; each action
    /// wraps its payload in an ApiResponse and sends it through IDEActionResult with an explicit
    /// HTTP status.
    /// </summary>
    [RoutePrefix("api/global/tryoutku")]
    [Authorize]
    public class GlobaltryoutkuController : ApiController
    {
        #region Tryoutku
        /// <summary>
        /// Uncached listing: GlobalService.GetPaketKu builds the complete response from the request
        /// and the caller, with the constant 3 passed through unchanged, and this action only
        /// returns it with HTTP 200.
        /// </summary>
        [Route("")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutku([FromBody] ApiRequestList value)
        {
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var gsvc = new GlobalService(cnTELVILIO, cnGlobal, "");
            var resp = await gsvc.GetPaketKu(value, 3, identity);
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Cached variant of the listing, keyed per student and member: a Redis hit skips the
        /// database entirely, and a miss loads the list through GlobalService and writes it back
        /// before the response is built.
        /// </summary>
        [Route("cache")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuChace([FromBody] ApiRequestList value)
        {
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var resp = new ApiResponse<ApiResponseList<TryoutKuDTO>>();

            var redisService = new RedisService();

            // The cache entry is looked up by the caller's SiswaID and MemberID, so two students
            // under different members never share an entry.
            List<TryoutKuDTO> data = await redisService.GetTryoutku(identity.SiswaID, identity.MemberID);
            if (data == null)
            {
                var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
                var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

                var gsvc = new GlobalService(cnTELVILIO, cnGlobal, "");
                data = await gsvc.GetPaketKuCache(value, identity);
                // The list is stored before the TotalTryout filter below runs, so the cache keeps
                // every package and the filter is applied again on each read.
                await redisService.SetTryoutku(data, identity.SiswaID, identity.MemberID);
            }

            if (data != null)
            {
                // Drops packages whose TotalTryout is zero or negative; a cached list of 5 where 2
                // have TotalTryout 0 returns 3 records.
                data = data.Where(q => q.TotalTryout > 0).ToList();    
            }
            
            resp.StatusCode = 200;
            resp.Message = "Success";
            // PageIndex and PageSize are only echoed from the request; the list is not sliced, and
            // both totals equal the filtered count.
            resp.Data = new ApiResponseList<TryoutKuDTO>
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = data.Count,
                TotalRecordsFiltered = data.Count
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuById(long id)
        {
            var resp = new ApiResponse<TryoutKuDTO>();
            // An id of 0 is answered with StatusCode 500 and an error message inside the body,
            // while the HTTP status itself stays 200.
            if (id == 0)
            {
                resp.StatusCode = 500;
                resp.Message = "Parameter id salah.";
                return new IDEActionResult<ApiResponse<TryoutKuDTO>>(Request, resp, HttpStatusCode.OK);
            }
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            // TryoutKuManager works only against the Global database and receives the caller so it
            // can resolve the tryout for that user.
            var svc = new TryoutKuManager(cnGlobal);
            var data = await svc.GetTryoutKu(id, identity);
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<TryoutKuDTO>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region Paket Tryoutku
        /// <summary>
        /// Lists the packages of one tryout for the calling student from the VTryoutKuPaket view,
        /// enriches each row, and then keeps only the rows matching the tier of the first row.
        /// </summary>
        [Route("paket")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuPaket([FromUri] TryoutKuPaketRequest value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuPaketDTO>>();
            var count = 0;
            var filteredCount = 0;
            var records = new List<TryoutKuPaketDTO>();
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;

            var gsvc = new GlobalService(cnTELVILIO, cnGlobal, "");
            JadwalUjianAbsensiManager jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            using (var cn = new System.Data.SqlClient.SqlConnection(cnGlobal))
            {
                cn.Open();
                // The student filter comes from the caller's identity rather than the request, so
                // a student can only list their own rows.
                StringBuilder sql = new StringBuilder("SELECT * FROM VTryoutKuPaket WHERE siswaID = @SiswaID AND TryoutKuID = @TryoutKuID");
                var p = new Dapper.DynamicParameters();
                p.Add("@SiswaID", identity.SiswaID);
                p.Add("@TryoutKuID", value.TryoutKuID);

                // The schedule filter is added only for a positive JadwalUjianID; 0 or a negative
                // value lists every schedule of the tryout.
                if (value.JadwalUjianID > 0)
                {
                    sql.Append(" AND JadwalUjianID = @JadwalUjianID");
                    p.Add("@JadwalUjianID", value.JadwalUjianID);
                }

                if (!string.IsNullOrEmpty(value.Keyword))
                {
                    sql.Append(" AND NamaPaket LIKE @Keyword");
                    // The keyword is wrapped in % wildcards and passed as a parameter, so "TO 1"
                    // matches any NamaPaket containing that text.
                    p.Add("@Keyword", "%" + value.Keyword + "%");
                }

                // The RECOMPILE hint must stay the last thing appended, after every optional WHERE
                // clause, because it ends the statement.
                sql.Append(" OPTION (RECOMPILE)");
                records = cn.Query<TryoutKuPaketDTO>(sql.ToString(), p).ToList();
                
                if (records.Any())
                {
                    // Each row gets its time-type label and style from
                    // GlobalService.SetJenisWaktu; its subject list is loaded only when
                    // IncSummaryPaket is true, and its attendance status comes from
                    // JadwalUjianAbsensiManager.
                    foreach (var paket in records)
                    {
                        // Jenis Waktu
                        gsvc.SetJenisWaktu(paket.JenisWaktu, out string jenisWaktuName, out string jenisWaktuStyle);
                        paket.JenisWaktuName = jenisWaktuName;
                        paket.JenisWaktuStyle = jenisWaktuStyle;

                        // Mapel per Paket
                        if (value.IncSummaryPaket == true)
                        {
                            // Runs one extra query per package on the same open connection, so
                            // summaries add a round trip for every returned row.
                            paket.DataMateri = cn.Query<TELVILIO.Addon.Global.Model.PaketProgramDetailMateri>("select * from PaketProgramDetailMateri where PaketProgramDetailID = @id", new { id = paket.PaketProgramDetailID }).ToList();
                        }

                        // Jadwal Ujian Absensi
                        // Sudah mengikuti Tryout
                        paket.JadwalUjianAbsensiStatus = jadwalUjianAbsensiManager.GetStatusID(paket.JadwalUjianID, identity.SiswaID.GetValueOrDefault(), identity.MemberID);
                    }
                    
                    // The tier of the first row decides the filter for the whole list, so the
                    // order of rows from the view affects which tier is used.
                    int jenisPaket = records.First().JenisPaket;

                    // For tier 1, 2 or 3, a row is kept if it carries that tier's flag or carries
                    // none of the three flags; with tier 2, a premium-only row is dropped, while a
                    // regular row and an unflagged row are kept. Any other tier value skips
                    // filtering.
                    if (jenisPaket == 1)
                    {
                        records = records.Where(x => x.IniGratis || !x.IniGratis && !x.IniReguler && !x.IniPremium).ToList();
                    }
                    else if (jenisPaket == 2)
                    {
                        records = records.Where(x => x.IniReguler || !x.IniGratis && !x.IniReguler && !x.IniPremium).ToList();
                    }
                    else if (jenisPaket == 3)
                    {
                        records = records.Where(x => x.IniPremium || !x.IniGratis && !x.IniReguler && !x.IniPremium).ToList();
                    }

                    // Both totals are counted after the tier filter, so they describe the returned
                    // list; when the query finds nothing, they stay 0.
                    count = records.Count();
                    filteredCount = count;
                }

                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<TryoutKuPaketDTO>()
            {
                Records = records,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = count,
                TotalRecordsFiltered = filteredCount
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuPaketDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Lists the packages of a tryout that the student already has an attendance record for
        /// (JadwalUjianAbsensiID above 0), as the basis for discussion pages.
        /// </summary>
        [Route("paket-pembahasan")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuPaketPembahasan([FromUri] TryoutKuPaketDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuPaketDTO>>();
            var count = 0;
            var filteredCount = 0;
            var records = new List<TryoutKuPaketDTO>();
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var gsvc = new GlobalService(cnTELVILIO, cnGlobal, "");
            using (var cn = new System.Data.SqlClient.SqlConnection(cnGlobal))
            {
                cn.Open();
                var identity = CustomAuthorize.GetCurrentUser(ActionContext);
                var sql = "select * from VTryoutKuPaket where siswaID=@SiswaID and TryoutKuID=@TryoutKuID and JadwalUjianAbsensiID > 0 OPTION (RECOMPILE)";
                // Only TryoutKuID is read from the bound DTO; the student again comes from the
                // caller's identity.
                records = cn.Query<TryoutKuPaketDTO>(sql, new { SiswaID = identity.SiswaID, TryoutKuID = value.TryoutKuID }).ToList();
                
                // Only the time-type name and style are added here; unlike the package listing,
                // there is no subject summary, status lookup or tier filter.
                foreach (var paket in records)
                {
                    // Jenis Waktu
                    gsvc.SetJenisWaktu(paket.JenisWaktu, out string jenisWaktuName, out string jenisWaktuStyle);
                    paket.JenisWaktuName = jenisWaktuName;
                    paket.JenisWaktuStyle = jenisWaktuStyle;
                }

                count = records.Count();
                filteredCount = count;
                cn.Close();
            }
            resp.StatusCode = 200;
            resp.Message = "Success";
            // No paging fields are set, so PageIndex and PageSize keep their defaults.
            resp.Data = new ApiResponseList<TryoutKuPaketDTO>()
            {
                Records = records,
                TotalRecords = count,
                TotalRecordsFiltered = filteredCount
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuPaketDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region Hasil
        /// <summary>
        /// Returns the caller's results per package from GlobalService.GetHasilPaket; for members
        /// listed below, BUMN packages are rescored here with their own weights and pass
        /// thresholds.
        /// </summary>
        [Route("hasil-paket")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> GetTryoutkuHasilPaket([FromUri] TryoutKuHasilPaketDTO value)
        {
            var resp = new ApiResponse<ApiResponseList<TryoutKuHasilPaketDTO>>();
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            var service = new GlobalService(cnTELVILIO, cnGlobal, "");
            var records = await service.GetHasilPaket(value, identity);

            // BUMN
            if (records.Any())
            {
                // The rescoring runs only when the caller's MemberID is in this list; for other
                // members, the records are returned as the service built them.
                var memberIDs = new List<int>(){ 21 };

                if (memberIDs.Contains(identity.MemberID))
                {
                    // Collects the schedules of packages whose name contains "bumn"
                    // (case-insensitive) but not "tahap 2"; these get the AKHLAK, TKD and Wawasan
                    // Kebangsaan scoring.
                    var JadwalUjianIDs = records
                        .Where(q => q.NamaPaket.ToLower().Contains("bumn") && !q.NamaPaket.ToLower().Contains("tahap 2"))
                        .Select(s => s.JadwalUjianID).ToList();

                    if (JadwalUjianIDs.Count > 0)
                    {
                        foreach (var record in records)
                        {
                            if (JadwalUjianIDs.Contains(record.JadwalUjianID))
                            {
                                // Fetches subject-level detail for every matched schedule, once
                                // per matching record, then keeps only the rows of the current
                                // schedule.
                                var detailHasil = service.GetHasilPaketDetail(JadwalUjianIDs, identity, record.JadwalUjianAbsensiID);

                                record.Nilai = 0;
                                var akhlahDetailHasil = detailHasil.Where(q => q.JadwalUjianID == record.JadwalUjianID).ToList();
                                var result = GetKaluklasiNilaiBUMN(akhlahDetailHasil);

                                // The helper returns [Akhlak, TKD, weighted total, Wawasan], so
                                // indexes 0, 1 and 3 are the three subject grades checked against
                                // the thresholds.
                                var isNilaiLolos = IsNilaiBUMNLolos(result[0], result[1], result[3]);

                                record.HasilStatus = isNilaiLolos ? "Lulus" : "Tidak Lulus";
                                // Nilai becomes the weighted total, and the three subject grades
                                // are stored separately, each rounded to two decimals.
                                record.Nilai = Math.Round(result[2], 2);
                                record.NilaiAkhlak = Math.Round(result[0], 2);
                                record.NilaiTkd = Math.Round(result[1], 2);
                                record.NilaiWawasanKebangsaan = Math.Round(result[3], 2);
                            }
                        }
                    }

                    // Packages whose name contains "inggris" or "tahap 2" get the English and
                    // Learning Agility scoring; a record that also matched the BUMN test above is
                    // scored again, and these values overwrite the earlier ones.
                    var bahasaInggrisDanLearningAgility = records
                        .Where(q => q.NamaPaket.ToLower().Contains("inggris") || q.NamaPaket.ToLower().Contains("tahap 2"))
                        .ToList();

                    if (bahasaInggrisDanLearningAgility.Count > 0)
                    {
                        foreach (var record in bahasaInggrisDanLearningAgility)
                        {
                                record.Nilai = 0;
                                // Unlike the block above, this scoring uses the DetailHasil
                                // already attached to the record and issues no extra query.
                                var result = GetKaluklasiNilaiBUMNInggris(record.DetailHasil);

                                // The helper returns [language total, halved Learning Agility,
                                // weighted total], so indexes 0 and 1 feed the pass check.
                                var isNilaiLolos = IsNilaiBUMNInggrisLolos(result[0], result[1]);

                                record.HasilStatus = isNilaiLolos ? "Lulus" : "Tidak Lulus";
                                record.Nilai = Math.Round(result[2], 2);
                                record.Nilai1 = Math.Round(result[0], 2);
                                record.Nilai2 = Math.Round(result[1], 2);
                        }
                    }
                }
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            // The full record list is returned with fixed paging values of 0, and both totals are
            // its count.
            resp.Data = new ApiResponseList<TryoutKuHasilPaketDTO>()
            {
                PageIndex = 0,
                PageSize = 0,
                Records = records,
                TotalRecords = records.Count(),
                TotalRecordsFiltered = records.Count()
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<TryoutKuHasilPaketDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region Action
        /// <summary>
        /// Cancels a purchased program through BeliManager; id 0 is rejected with an ApiException
        /// before any lookup.
        /// </summary>
        [Route("batalkan")]
        [HttpDelete]
        [ResponseType(typeof(ApiResponse<DaftarDTO>))]
        public async Task<IHttpActionResult> CancelTryout(int id)
        {
            if (id == 0)
            {
                throw new ApiException("Bad Request");
            }
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var svc = new BeliManager(cnGlobal);
            var resp = await svc.BatalkanPembelianPaketProgram(id, identity);
            // The manager's own StatusCode decides the HTTP status: 200 passes through as OK, and
            // anything else is returned with the same body under HTTP 500.
            if (resp.StatusCode == 200)
            {
                return new IDEActionResult<ApiResponse<string>>(Request, resp, HttpStatusCode.OK);
            }
            return new IDEActionResult<ApiResponse<string>>(Request, resp, System.Net.HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Saves passing choices through one of three paths, checked in this order: a non-empty
        /// selection list creates several rows, otherwise a positive TryoutKuPassingID updates that
        /// row, and otherwise a single row is created.
        /// </summary>
        [Route("passing")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> CreatePassingTryout([FromBody] TryoutKuPassingDTO value)
        {
            var resp = new ApiResponse<TryoutKuPassingDTO>();
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            GlobalService gsvc = new GlobalService(cnTELVILIO, cnGlobal, "");

            if (value.PassingSelections.Any())
            {
                await gsvc.CreateMultiTryoutKuPassing(value, identity);
            }
            else if (value.TryoutKuPassingID > 0)
            {
                // Calls the PUT action directly as a method; its IHttpActionResult is discarded,
                // and this action returns its own Success response.
                await UpdatePassingTryout(value.TryoutKuPassingID, value);
            }
            else
            {
                await gsvc.CreateTryoutKuPassing(value, identity);
            }

            // The response carries no Data, only the status and message.
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TryoutKuPassingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Updates the university and major of one passing row, but only when the row belongs to
        /// the caller's member and was created by the caller.
        /// </summary>
        [Route("passing")]
        [HttpPut]
        [ResponseType(typeof(ApiResponse<PaketProgramDTO>))]
        public async Task<IHttpActionResult> UpdatePassingTryout(long id, [FromBody] TryoutKuPassingDTO value)
        {
            var resp = new ApiResponse<TryoutKuPassingDTO>();
            var paketProgram = new PaketProgramBeliDTO();
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            using (var cn = new System.Data.SqlClient.SqlConnection(cnGlobal))
            {
                cn.Open();

                var identity = CustomAuthorize.GetCurrentUser(ActionContext);
                // UpdatedBy, MemberID and UpdatedDate are overwritten from the identity and the
                // clock, so values for them sent by the client are ignored.
                value.UpdatedBy = identity.UserID;

                value.MemberID = identity.MemberID;
                value.UpdatedDate = DateTimeExtension.GetUTC();
                // Reusing UpdatedBy as the CreatedBy filter limits the update to rows the caller
                // created; for any other row, the update affects 0 rows.
                var sql = "update TryoutKuPassing set PassingID=@PassingID,PassingDetailID=@PassingDetailID,UpdatedBy=@UpdatedBy,UpdatedDate=@UpdatedDate where TryoutKuPassingID=@id and MemberID=@MemberID and CreatedBy=@UpdatedBy";
                // The affected-row count is not inspected, so the response reports Success whether
                // or not a row matched.
                int exec = cn.Execute(sql, new { value.PassingID, value.PassingDetailID, value.UpdatedBy, value.UpdatedDate, id, value.MemberID });

                cn.Close();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TryoutKuPassingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Saves the tryout's passing choices through GlobalService, then copies the first and
        /// second university and major choices onto the user record through UserManager.
        /// </summary>
        [Route("passing-multiple")]
        [HttpPost]
        public async Task<IHttpActionResult> CreatePassingMultipleTryout([FromBody] TryoutKuPassingDTO value)
        {
            var identity = CustomAuthorize.GetCurrentUser(ActionContext);
            var resp = new ApiResponse<TryoutKuPassingDTO>();
            var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var gsvc = new GlobalService(cnTELVILIO, cnGlobal, "");
            var userManager = new UserManager();
            // The passing rows are created before the user profile is updated; the two writes go
            // through separate services, with no shared transaction in this code.
            await gsvc.CreateTryoutKuPassingMultiple(value, identity);
            userManager.ChangePassing(new UserPassingDTO
            {
                Smptn1 = value.Smptn1,
                SmptnJurusan1 = value.SmptnJurusan1,
                Smptn2 = value.Smptn2,
                SmptnJurusan2 = value.SmptnJurusan2,
                UserID = identity.UserID.GetValueOrDefault()
            });
            resp.StatusCode = 200;
            resp.Message = "Success";
            return new IDEActionResult<ApiResponse<TryoutKuPassingDTO>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region Passing
        /// <summary>
        /// Reads the passing rows with this TryoutKuPassingID and folds them into one DTO whose
        /// first and second choices come from the first and last rows.
        /// </summary>
        [Route("passing/{id}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TryoutKuPassingDTO>))]
        public async Task<IHttpActionResult> GetTryoutPassingById(long id)
        {
            var resp = new ApiResponse<TryoutKuPassingDTO>();
            if (id == 0)
            {
                // An id of 0 is rejected before any query runs.
                throw new ApiException("Bad Request");
            }

            TryoutKuPassingDTO r = new TryoutKuPassingDTO();
            List<TryoutKuPassingDTO> records = new List<TryoutKuPassingDTO>();
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var cnTELVILIO = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;

            using (var cn = new System.Data.SqlClient.SqlConnection(cnGlobal))
            {
                cn.Open();
                var sql = "SELECT * FROM TryoutKuPassing where TryoutKuPassingID=@id";
                // The passing rows live in the Global database, but the university and major names
                // are looked up afterwards in the TELVILIO database.
                records = cn.Query<TryoutKuPassingDTO>(sql, new { id = id }).ToList();
                cn.Close();
            }

            if (records.Any())
            {
                foreach (var record in records)
                {
                    // A separate connection is opened for each record, and two lookups run on it;
                    // a name stays unset when its lookup finds no row.
                    using (var cn = new System.Data.SqlClient.SqlConnection(cnTELVILIO))
                    {
                        cn.Open();
                        var sql = "SELECT NamaUniversitas FROM passing where passingID=@PassingID";
                        var rn = cn.QueryFirstOrDefault<TryoutKuPassingDTO>(sql, new { record.PassingID });
                        if (rn != null)
                        {
                            record.NamaUniversitas = rn.NamaUniversitas;
                        }
                        sql = "SELECT Jurusan FROM passingDetail where passingID=@PassingID and passingDetailID=@PassingDetailID";
                        var rj = cn.QueryFirstOrDefault<TryoutKuPassingDTO>(sql, new { PassingID = record.PassingID, PassingDetailID = record.PassingDetailID });
                        if(rj != null)
                        {
                            record.Jurusan = rj.Jurusan;
                        }
                        cn.Close();
                    }

                }

                // The first row supplies the base fields and the first choice; with a single row,
                // the last row is the same one, so both choices are identical.
                var first = records.FirstOrDefault();
                r = new TryoutKuPassingDTO()
                {
                    TryoutKuID = first.TryoutKuID,
                    TryoutKuPassingID = first.TryoutKuPassingID,
                    MemberID = first.MemberID,
                    PassingID = first.PassingID,
                    PassingDetailID = first.PassingDetailID,
                    PaketProgramDetailID = first.PaketProgramDetailID,
                    NamaUniversitas = first.NamaUniversitas,
                    Jurusan = first.Jurusan,
                    Smptn1 = first.PassingID,
                    Smptn1Name = first.NamaUniversitas,
                    SmptnJurusan1 = first.PassingDetailID,
                    SmptnJurusan1Name = first.Jurusan
                };
                // With 2 rows, row 1 fills Smptn1 and SmptnJurusan1, and row 2 fills Smptn2 and
                // SmptnJurusan2. When no rows are found, the empty DTO created above is returned.
                var last = records.LastOrDefault();
                if (last != null)
                {
                    r.Smptn2 = last.PassingID;
                    r.Smptn2Name = last.NamaUniversitas;
                    r.SmptnJurusan2 = last.PassingDetailID;
                    r.SmptnJurusan2Name = last.Jurusan;
                }
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = r;
            return new IDEActionResult<ApiResponse<TryoutKuPassingDTO>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// Lists every passing row of a tryout with its university and major names in one joined
        /// query; a tryoutkuId of 0 is rejected.
        /// </summary>
        [Route("passing/bytryoutkuid/{tryoutkuId}")]
        [HttpGet]
        [ResponseType(typeof(ApiResponse<TryoutKuPassingDTO>))]
        public async Task<IHttpActionResult> GetPassingByTryoutkuId(int tryoutkuId)
        {
            var resp = new ApiResponse<List<TryoutKuPassingSelectDTO>>();
            if (tryoutkuId == 0)
            {
                throw new ApiException("Bad Request");
            }
            List<TryoutKuPassingSelectDTO> records = new List<TryoutKuPassingSelectDTO>();
            var cnGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;

            using (var cn = new System.Data.SqlClient.SqlConnection(cnGlobal))
            {
                cn.Open();
                // The joins reach the TELVILIO_OBSATO database by three-part names and read with
                // NOLOCK, so uncommitted rows can appear. Because they are inner joins, a passing
                // row without a matching Passing or PassingDetail row is left out.
                var sql = "SELECT tkp.*,p.NamaUniversitas,pd.Jurusan " +
                    "FROM TryoutKuPassing (nolock) tkp " +
                    "inner join TELVILIO_OBSATO.dbo.Passing (nolock) p on tkp.PassingID=p.PassingID " +
                    "inner join TELVILIO_OBSATO.dbo.PassingDetail (nolock) pd on pd.PassingDetailID=tkp.PassingDetailID " +
                    "where tkp.TryoutKuID=@tryoutkuId ";
                records = cn.Query<TryoutKuPassingSelectDTO>(sql, new { tryoutkuId = tryoutkuId }).ToList();
                cn.Close();
            }

            resp.StatusCode = 200;
            resp.Message = "Success";
            resp.Data = records;
            return new IDEActionResult<ApiResponse<List<TryoutKuPassingSelectDTO>>>(Request, resp, HttpStatusCode.OK);
        }
        #endregion

        #region private methode
        /// <summary>
        /// Turns subject-level counts into percentage grades for AKHLAK, Wawasan Kebangsaan and
        /// TKD, where TKD is every other subject name, and into a weighted total.
        /// </summary>
        private List<double> GetKaluklasiNilaiBUMN(List<HasilTryoutDTO> records)
        {
            string akhlahPelajaranName = "AKHLAK";
            // Correct answers and question counts are summed per group before dividing, so several
            // detail rows of the same subject are pooled.
            int jumlahJawabanBenarAkhlak = records
                .Where(q => q.NamaPelajaran == akhlahPelajaranName)
                .Sum(q => q.Benar);
            int jumlahSoalAkhlak = records
                .Where(q => q.NamaPelajaran == akhlahPelajaranName)
                .Sum(q => q.JumlahSoal);

            string wawasanPelajaranName = "Wawasan Kebangsaan";
            int jumlahJawabanBenarWawasan = records
                .Where(q => q.NamaPelajaran == wawasanPelajaranName)
                .Sum(q => q.Benar);
            int jumlahSoalWawasan = records
                .Where(q => q.NamaPelajaran == wawasanPelajaranName)
                .Sum(q => q.JumlahSoal);

            int jumlahJawabanBenarTkd = records
                .Where(q => q.NamaPelajaran != akhlahPelajaranName && q.NamaPelajaran != wawasanPelajaranName)
                .Sum(q => q.Benar);
            int jumlahSoalTkd = records
                .Where(q => q.NamaPelajaran != akhlahPelajaranName && q.NamaPelajaran != wawasanPelajaranName)
                .Sum(q => q.JumlahSoal);

            // The multiply and divide run in integer arithmetic before the result becomes a
            // double, so 7 correct of 9 gives 77 instead of 77.78; an empty group divides by 1 and
            // scores 0.
            double NilaiAkhlak = jumlahJawabanBenarAkhlak * 100 / (jumlahSoalAkhlak == 0 ? 1 : jumlahSoalAkhlak);
            double NilaiTKD = jumlahJawabanBenarTkd * 100 / (jumlahSoalTkd == 0 ? 1 : jumlahSoalTkd);
            double NilaiWawasanKebangsaan = jumlahJawabanBenarWawasan * 100 / (jumlahSoalWawasan == 0 ? 1 : jumlahSoalWawasan);

            // Weights are 50% Akhlak, 40% TKD and 10% Wawasan; grades of 70, 60 and 50 give 35 +
            // 24 + 5 = 64.
            double nilai = NilaiAkhlak * 0.5 + NilaiTKD * 0.4 + NilaiWawasanKebangsaan * 0.1;

            // Callers rely on this order: index 0 Akhlak, 1 TKD, 2 weighted total, 3 Wawasan.
            return new List<double>() { NilaiAkhlak, NilaiTKD, nilai, NilaiWawasanKebangsaan };
        }

        /// <summary>
        /// Sums NilaiAkhir for Learning Agility and, separately, for every other subject (treated
        /// as the language score), then weights them.
        /// </summary>
        private List<double> GetKaluklasiNilaiBUMNInggris(List<HasilTryoutDTO> records)
        {
            string lApelajaranName = "Learning Agility";
            double? learningAgility = records
                .Where(q => q.NamaPelajaran == lApelajaranName)
                .Sum(q => q.NilaiAkhir);
            double? totalNilaiBahasa = records
                .Where(q => q.NamaPelajaran != lApelajaranName)
                .Sum(q => q.NilaiAkhir);
            
            // Only a positive Learning Agility sum is halved; a sum of 0 or less scores 0. A sum
            // of 40 gives 20.
            double totalNilaiLa = learningAgility > 0 ? (double)learningAgility / 2 : 0;
            double totalNilaiB = ((double)totalNilaiBahasa);

            // With a language total of 460 and a Learning Agility score of 20, the total is 20 ×
            // 0.2 + 460 × 0.8 = 4 + 368 = 372.
            double nilai = totalNilaiLa * 0.2 + totalNilaiB * 0.8;

            // Callers rely on this order: index 0 language total, 1 halved Learning Agility, 2
            // weighted total.
            return new List<double>() { totalNilaiB, totalNilaiLa, nilai };
        }

        /// <summary>
        /// Passing needs all three grades at or above their limits, inclusive; 70, 60 and 50 pass,
        /// while 64 for Akhlak fails whatever the other grades are.
        /// </summary>
        private bool IsNilaiBUMNLolos(double nilaiAkhlak, double nilaiTKD, double nilaiWawasan)
        {
            return nilaiAkhlak >= 65 && nilaiTKD >= 58 && nilaiWawasan >= 50;
        }

        /// <summary>
        /// Both limits are inclusive: a language total of 460 with Learning Agility 20 passes,
        /// while 449 fails regardless of Learning Agility.
        /// </summary>
        private bool IsNilaiBUMNInggrisLolos(double nilaiBahasaInggris, double nilaiLearningAgility)
        {
            return nilaiBahasaInggris >= 450 && nilaiLearningAgility >= 16;
        }

        #endregion
    }
}
