/*
 * Serves authenticated exam-result endpoints under api/global/hasil: per-subject scores for a
 * schedule, the scores of the sequence-1 attendance, two weighted BUMN pass/fail summaries, and
 * two certificate lookups. Each endpoint gets the caller from CustomAuthorize.GetCurrentUser and
 * scopes its manager lookups by that user's UserID and MemberID. The score endpoints build
 * HasilTryoutDTO rows from attendance and score records through the manager classes. Several of
 * them then correct question and wrong counts against the soal table on the TELVILIOConnection
 * database. The BUMN endpoints pass those rows to private calculators whose fixed thresholds must
 * match the minimums they report.
 */
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.API.Custom;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using JenisPelajaran = TELVILIO.Manager.Enum.PaketPelajaranJenisEnum;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using static Dapper.SqlMapper;

namespace TELVILIO.API.Controllers.Addons
{
    /// <summary>
    /// Every action requires an authenticated caller, and its route is relative to the
    /// api/global/hasil prefix.
    /// </summary>
    [Authorize]
    [RoutePrefix("api/global/hasil")]
    public class GlobalHasilController : ApiController
    {
        public GlobalHasilController()
        {

        }

        /// <summary>
        /// Returns per-subject results for one schedule, with the source chosen by the schedule's
        /// Jenis. UTBK-type packages read precomputed rows from TempNilaiUjianUTBK. Jenis 15
        /// rebuilds percentage scores and drops elective subjects the student did not choose. All
        /// other kinds copy stored scores. The two score branches produce rows only when the
        /// caller's attendance has EndUjian set. PageIndex and PageSize in the response are copied
        /// from the request.
        /// </summary>
        [Route("paket")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<HasilTryoutDTO>>))]
        public async Task<IHttpActionResult> GetNilaiById(ApiRequestList value, [FromUri] int jadwalUjianID)
        {
            ApiResponse<ApiResponseList<HasilTryoutDTO>> resp = new ApiResponse<ApiResponseList<HasilTryoutDTO>>();
            // A null body is rejected before any lookup or database access.
            if (value == null)
                throw new ApiException("Bad Request");

            // Only the TempNilaiUjianUTBK branch sets these counts; the other branches leave them
            // at 0.
            var totalRecords = 0;
            var totalRecordsFiltered = 0;

            List<HasilTryoutDTO> records = new List<HasilTryoutDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            // The global database holds the UTBK temp table. The TELVILIO database is used
            // afterwards to count soal rows.
            string connectionStringTelvilioSiswa = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            string connectionStringTelvilioGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            var jadwalUjianManager = new JadwalUjianManager();
            var jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            var jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
            var paketManager = new PaketManager();
            // The schedule is looked up within the caller's member scope. Its Jenis chooses the
            // branch below and also the rule used in the final fix-up loop.
            var jadwal = jadwalUjianManager.GetById(jadwalUjianID, currentUser.MemberID);
            if (jadwal.Jenis == (int)JenisPaket.UtbkPasca || jadwal.Jenis == (int)JenisPaket.Pintar || jadwal.Jenis == (int)JenisPaket.Pintar2)
            {
                using (var mainConn = new SqlConnection(connectionStringTelvilioGlobal))
                {
                    mainConn.Open();
                    // Rows are filtered to this caller and schedule and ordered by Seq, so the
                    // response keeps that order.
                    var q = "select * from TempNilaiUjianUTBK a ";
                    q += " WHERE a.UserID=@UserID and a.jadwalUjianID=@jadwalUjianID";
                    q += " ORDER BY [Seq] asc";
                    records = mainConn.Query<HasilTryoutDTO>(q, new { UserID = currentUser.UserID, Skip = value.Skip, PageSize = value.PageSize, jadwalUjianID = jadwalUjianID }).ToList();
                    // Both totals equal the number of rows returned.
                    totalRecords = records.Count();
                    totalRecordsFiltered = totalRecords;
                    mainConn.Close();
                }
            }
            else if (jadwal.Jenis == 15)
            {
                // Scores are read only for an attendance record whose EndUjian is set, so a
                // missing or unfinished attempt yields an empty list.
                var absen = jadwalUjianAbsensiManager.Get(jadwalUjianID, currentUser.UserID, currentUser.MemberID);
                if (absen != null)
                {
                    if (absen.EndUjian != null)
                    {
                        var items = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, currentUser.MemberID);

                        // Filled as a side effect inside the Select lambda, so it is complete only
                        // after ToList has run; the removal happens after that.
                        List<int> excludeIds = new List<int>();
                        records = items.Select(x =>
                        {
                            var paket = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                            if (paket.Jenis == (int)JenisPelajaran.Pilihan)
                            {
                                // An elective subject is kept when its ID matches either
                                // PilihanPelajaran1 or PilihanPelajaran2, and it is excluded
                                // otherwise.
                                if (!(paket.PaketPelajaranID == absen.PilihanPelajaran1) && !(paket.PaketPelajaranID == absen.PilihanPelajaran2))
                                {
                                    excludeIds.Add(paket.PaketPelajaranID);
                                }
                            }

                            // Kosong is the package question count minus correct and wrong
                            // answers. Under lifted nullable arithmetic it becomes null when
                            // either stored count is null. Example: 40 questions, 25 correct and
                            // 10 wrong give 5.
                            return new HasilTryoutDTO()
                            {
                                JadwalUjianID = jadwalUjianID,
                                JumlahSoal = paket.JumlahSoal,
                                Benar = x.Benar ?? 0,
                                Salah = x.Salah ?? 0,
                                Kosong = paket.JumlahSoal - x.Benar - x.Salah,
                                NilaiAkhir = Math.Round(x.PersentaseBenar ?? 0),
                                Passing = paket.Passing ?? 0,
                                PaketPelajaranID = x.PaketPelajaranID,
                                NamaPelajaran = x.NamaPelajaran,
                                PersentaseBenar = Math.Round(x.PersentaseBenar ?? 0),
                            };
                        }).ToList();

                        // Removes every row whose subject ID was collected above.
                        records.RemoveAll(x => excludeIds.Contains(x.PaketPelajaranID));

                        foreach (var item in records)
                        {
                            // The score is the percentage correct, rounded to a whole number; for
                            // example, 30 of 40 correct gives 75. This runs before JumlahSoal is
                            // backfilled, and the final loop recomputes it with a zero guard.
                            item.NilaiUTBK = Math.Round(((double)item.Benar / (double)item.JumlahSoal) * 100, 0);
                            item.NilaiAkhir = item.NilaiUTBK;
                        }
                    }
                }

            }
            else
            {
                // Same finished-attendance requirement as the Jenis 15 branch, but no elective
                // filtering.
                var absen = jadwalUjianAbsensiManager.Get(jadwalUjianID, currentUser.UserID, currentUser.MemberID);
                if (absen != null)
                {
                    if (absen.EndUjian != null)
                    {
                        var items = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, currentUser.MemberID);

                        // Stored Skor becomes both NilaiUTBK and NilaiAkhir, and Kosong is taken
                        // from the stored value instead of being derived.
                        items.ForEach(x =>
                        {
                            var paket = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                            records.Add(new HasilTryoutDTO()
                            {
                                JadwalUjianID = jadwalUjianID,
                                JumlahSoal = paket.JumlahSoal,
                                Benar = x.Benar ?? 0,
                                Salah = x.Salah ?? 0,
                                NilaiUTBK = x.Skor ?? 0,
                                Passing = paket.Passing ?? 0,
                                NamaPelajaran = x.NamaPelajaran,
                                PaketPelajaranID = x.PaketPelajaranID,
                                NilaiAkhir = x.Skor ?? 0,
                                Kosong = x.Kosong ?? 0,
                                PersentaseBenar = Math.Round(x.PersentaseBenar ?? 0),
                            });
                        });
                    }
                }
            }


            // A fix-up pass over the rows from whichever branch ran, sharing one connection for
            // all count queries.
            using (var conn = new SqlConnection(connectionStringTelvilioSiswa))
            {
                conn.Open();
                foreach (var record in records)
                {
                    // A zero question count from the package is replaced by counting the soal rows
                    // for that subject, one query per such row.
                    if (record.JumlahSoal == 0)
                    {
                        record.JumlahSoal = conn.QueryFirst<int>("select count(*) from soal where PaketPelajaranID=@PaketPelajaranID ",
                            new { PaketPelajaranID = record.PaketPelajaranID }, null, null);
                    }

                    if (jadwal.Jenis != 15)
                    {
                        // Outside Jenis 15, Salah is redefined as every question not answered
                        // correctly, so blanks count as wrong. Example: 40 questions with 25
                        // correct gives Salah 15.
                        record.Salah = record.JumlahSoal - record.Benar;
                    }
                    else
                    {
                        // For Jenis 15 the percentage is recomputed with the final question count;
                        // zero questions gives 0 instead of a division by zero.
                        record.NilaiUTBK = record.JumlahSoal == 0 ? 0 : Math.Round(((double)record.Benar / (double)record.JumlahSoal) * 100, 0);
                        record.NilaiAkhir = record.NilaiUTBK;
                    }

                }
                conn.Close();
            }

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            resp.Data = new ApiResponseList<HasilTryoutDTO>
            {
                Records = records,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<HasilTryoutDTO>>>(
                Request,
                resp,
                HttpStatusCode.OK
            );
        }


        /// <summary>
        /// Returns the stored per-subject scores of the caller's attendance fetched with sequence 1
        /// for this schedule, provided EndUjian is set. Unlike the paket endpoint, it neither
        /// backfills JumlahSoal nor recomputes Salah, and its total counts are always 0.
        /// </summary>
        [Route("nilai-pertama")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<HasilTryoutDTO>>))]
        public async Task<IHttpActionResult> GetDetailNilaiPertama(ApiRequestList value, [FromUri] int jadwalUjianID)
        {
            ApiResponse<ApiResponseList<HasilTryoutDTO>> resp = new ApiResponse<ApiResponseList<HasilTryoutDTO>>();
            if (value == null)
                throw new ApiException("Bad Request");

            var totalRecords = 0;
            var totalRecordsFiltered = 0;

            List<HasilTryoutDTO> records = new List<HasilTryoutDTO>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);


            var jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            var jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
            var paketManager = new PaketManager();


            // Looked up by sequence 1 within the caller's user and member scope; null leaves the
            // record list empty.
            var absen = jadwalUjianAbsensiManager.GetBySequence(1, jadwalUjianID, currentUser.UserID, currentUser.MemberID);
            if (absen != null)
            {
                if (absen.EndUjian != null)
                {
                    var items = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, currentUser.MemberID);

                    items.ForEach(x =>
                    {
                        var paket = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                        // JadwalUjianID is taken from the attendance record, not from the query
                        // value.
                        records.Add(new HasilTryoutDTO()
                        {
                            JadwalUjianID = absen.JadwalUjianID,
                            Benar = x.Benar ?? 0,
                            Salah = x.Salah ?? 0,
                            NilaiUTBK = x.Skor ?? 0,
                            Passing = paket.Passing ?? 0,
                            NamaPelajaran = x.NamaPelajaran,
                            PaketPelajaranID = x.PaketPelajaranID,
                            NilaiAkhir = x.Skor ?? 0,
                            Kosong = x.Kosong ?? 0,
                            JumlahSoal = paket.JumlahSoal,
                            PersentaseBenar = Math.Round(x.PersentaseBenar ?? 0),
                        });
                    });
                }
            }
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            resp.Data = new ApiResponseList<HasilTryoutDTO>
            {
                Records = records,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered
            };

            return new IDEActionResult<ApiResponse<ApiResponseList<HasilTryoutDTO>>>(
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        /// <summary>
        /// Builds the weighted BUMN summary for one attendance record. It produces Akhlak, TKD and
        /// Wawasan Kebangsaan percentages, their weighted total, a pass flag, and the per-subject
        /// rows as Detail. The response body is HasilTryoutBUMNDTO.
        /// </summary>
        [Route("paket-bumn")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<HasilTryoutDTO>>))]
        public async Task<IHttpActionResult> GetNilaiByIdBUMN([FromBody] HasilTryoutReq request)
        {
            ApiResponse<HasilTryoutBUMNDTO> resp = new ApiResponse<HasilTryoutBUMNDTO>();
            if (request == null)
                throw new ApiException("Bad Request");

            List<HasilTryoutDTO> records = new List<HasilTryoutDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            List<JadwalUjianNilaiDTO> items = new List<JadwalUjianNilaiDTO>();
            string connectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var absenId = request.JadwalUjianAbsensiID;

            var jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            var jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
            var paketManager = new PaketManager();

            // Scores load only when the attendance record exists in the caller's member scope and
            // was created by the caller. Otherwise items stays empty, every score is 0 and IsLolos
            // is false.
            if (jadwalUjianAbsensiManager.GetById(absenId, currentUser.MemberID)?.CreatedBy == currentUser.UserID)
                items = jadwalUjianNilaiManager.GetByAbsensiId(request.JadwalUjianAbsensiID, currentUser.MemberID);
            items.ForEach(x =>
            {
                var paket = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                records.Add(new HasilTryoutDTO()
                {
                    JadwalUjianID = request.JadwalUjianID,
                    Benar = x.Benar ?? 0,
                    Salah = x.Salah ?? 0,
                    NilaiUTBK = x.Skor ?? 0,
                    Passing = paket.Passing ?? 0,
                    NamaPelajaran = x.NamaPelajaran,
                    PaketPelajaranID = x.PaketPelajaranID,
                    NilaiAkhir = x.Skor ?? 0
                });
            });

            // Unlike the paket endpoint, JumlahSoal is always replaced by the soal row count, and
            // Salah is then derived as count minus correct.
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                foreach (var record in records)
                {
                    record.JumlahSoal = conn.QueryFirst<int>("select count(*) from soal where PaketPelajaranID=@PaketPelajaranID ",
                        new { PaketPelajaranID = record.PaketPelajaranID }, null, null);

                    record.Salah = record.JumlahSoal - record.Benar;
                }
                conn.Close();
            }

            // The result order is Akhlak, TKD, total, Wawasan, and the indexes below depend on
            // that order.
            var results = GetKaluklasiNilaiBUMN(records);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            // The reported minimums repeat the thresholds in IsNilaiBUMNLolos, so the two must
            // change together. The pass check uses the unrounded scores.
            resp.Data = new HasilTryoutBUMNDTO
            {
                NilaiAkhlak = Math.Round(results[0], 2),
                NilaiTKD = Math.Round(results[1], 2),
                NilaiTotal = Math.Round(results[2], 2),
                NilaiWawasanKebangsaan = Math.Round(results[3], 2),
                MinimalAkhlak = 65,
                MinimalTKD = 58,
                MinimalWawasanKebangsaan = 50,
                IsLolos = IsNilaiBUMNLolos(results[0], results[1], results[3]),
                Detail = records
            };
            return new IDEActionResult<ApiResponse<HasilTryoutBUMNDTO>>(
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        /// <summary>
        /// The English-variant BUMN summary works like paket-bumn, but it sums final scores instead
        /// of correct counts. It splits them into Learning Agility and English and weights them
        /// into a total with its own pass rule.
        /// </summary>
        [Route("paket-bumn-inggris")]
        [HttpPost]
        [ResponseType(typeof(ApiResponse<ApiResponseList<HasilTryoutDTO>>))]
        public async Task<IHttpActionResult> GetNilaiByIdBUMNInggris([FromBody] HasilTryoutReq request)
        {
            ApiResponse<HasilTryoutBUMNDTO> resp = new ApiResponse<HasilTryoutBUMNDTO>();
            if (request == null)
                throw new ApiException("Bad Request");

            List<HasilTryoutDTO> records = new List<HasilTryoutDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            List<JadwalUjianNilaiDTO> items = new List<JadwalUjianNilaiDTO>();
            string connectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            var absenId = request.JadwalUjianAbsensiID;

            var jadwalUjianAbsensiManager = new JadwalUjianAbsensiManager();
            var jadwalUjianNilaiManager = new JadwalUjianNilaiManager();
            var paketManager = new PaketManager();

            // Same ownership rule as paket-bumn: a missing record, or one created by someone else,
            // produces all-zero scores and a failing result.
            if (jadwalUjianAbsensiManager.GetById(absenId, currentUser.MemberID)?.CreatedBy == currentUser.UserID)
                items = jadwalUjianNilaiManager.GetByAbsensiId(request.JadwalUjianAbsensiID, currentUser.MemberID);
            items.ForEach(x =>
            {
                var paket = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                records.Add(new HasilTryoutDTO()
                {
                    JadwalUjianID = request.JadwalUjianID,
                    Benar = x.Benar ?? 0,
                    Salah = x.Salah ?? 0,
                    NilaiUTBK = x.Skor ?? 0,
                    Passing = paket.Passing ?? 0,
                    NamaPelajaran = x.NamaPelajaran,
                    PaketPelajaranID = x.PaketPelajaranID,
                    NilaiAkhir = x.Skor ?? 0
                });
            });

            // Question counts do not enter this score, which uses NilaiAkhir, but they are still
            // refreshed for the Detail rows.
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                foreach (var record in records)
                {
                    record.JumlahSoal = conn.QueryFirst<int>("select count(*) from soal where PaketPelajaranID=@PaketPelajaranID ",
                        new { PaketPelajaranID = record.PaketPelajaranID }, null, null);

                    record.Salah = record.JumlahSoal - record.Benar;
                }
                conn.Close();
            }

            // The result order is English, Learning Agility, total.
            var results = GetKaluklasiNilaiBUMNInggris(records);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";

            // Nilai1 is the English score and Nilai2 is the halved Learning Agility score. The
            // minimums repeat the thresholds in IsNilaiBUMNInggrisLolos.
            resp.Data = new HasilTryoutBUMNDTO
            {
                Nilai1 = Math.Round(results[0], 2),
                Nilai2 = Math.Round(results[1], 2),
                NilaiTotal = Math.Round(results[2], 2),
                MinimalNilai1 = 450,
                MinimalNilai2 = 16,
                IsLolos = IsNilaiBUMNInggrisLolos(results[0], results[1]),
                Detail = records
            };
            return new IDEActionResult<ApiResponse<HasilTryoutBUMNDTO>>(
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        /// <summary>
        /// Passes the TKA certificate lookup to SertifikatManager on the global database, with the
        /// query-string request and the current user, and wraps its result unchanged.
        /// </summary>
        [Route("sertifikat-tka")]
        [HttpGet]
        public async Task<IHttpActionResult> GetSertifikatTka([FromUri] SertifikatTkaRequest request)
        {
            ApiResponse<SertifikatTkaDto> resp = new ApiResponse<SertifikatTkaDto>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            string connectionStringGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            SertifikatManager sertifikatManager = new SertifikatManager(connectionStringGlobal);
            var response = await sertifikatManager.GetSertifikatTka(request, currentUser);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = response;

            return new IDEActionResult<ApiResponse<SertifikatTkaDto>>(
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        /// <summary>
        /// Same as sertifikat-tka, but calls GetSertifikatTkaByUjianKe.
        /// </summary>
        [Route("sertifikat-tka-sesi")]
        [HttpGet]
        public async Task<IHttpActionResult> GetSertifikatTkaBySesi([FromUri] SertifikatTkaRequest request)
        {
            ApiResponse<SertifikatTkaDto> resp = new ApiResponse<SertifikatTkaDto>();

            var currentUser = CustomAuthorize.GetCurrentUser(this.ActionContext);

            string connectionStringGlobal = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            SertifikatManager sertifikatManager = new SertifikatManager(connectionStringGlobal);
            var response = await sertifikatManager.GetSertifikatTkaByUjianKe(request, currentUser);

            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = response;

            return new IDEActionResult<ApiResponse<SertifikatTkaDto>>(
                Request,
                resp,
                HttpStatusCode.OK
            );
        }

        /// <summary>
        /// Groups rows by exact, case-sensitive NamaPelajaran: AKHLAK, Wawasan Kebangsaan, and
        /// every other name as TKD. Each group scores correct answers times 100 over its question
        /// total.
        /// </summary>
        private List<double> GetKaluklasiNilaiBUMN(List<HasilTryoutDTO> records)
        {
            string akhlahPelajaranName = "AKHLAK";
            var totalNilaiAkhlah = records.Where(q => q.NamaPelajaran == akhlahPelajaranName).Sum(q => q.Benar);
            var totalSoalAkhlah = records.Where(q => q.NamaPelajaran == akhlahPelajaranName).Sum(q => q.JumlahSoal);

            var wawasanPelajaranName = "Wawasan Kebangsaan";
            var totalNilaiWawasan = records.Where(q => q.NamaPelajaran == wawasanPelajaranName).Sum(q => q.Benar);
            var totalSoalWawasan = records.Where(q => q.NamaPelajaran == wawasanPelajaranName).Sum(q => q.JumlahSoal);

            var totalNilaiTKD = records.Where(q => q.NamaPelajaran != akhlahPelajaranName && q.NamaPelajaran != wawasanPelajaranName).Sum(q => q.Benar);
            var totalSoalTKD = records.Where(q => q.NamaPelajaran != akhlahPelajaranName && q.NamaPelajaran != wawasanPelajaranName).Sum(q => q.JumlahSoal);

            // A zero question total is replaced by 1, so a group with no rows scores 0 instead of
            // dividing by zero. Example: 39 correct of 60 gives 3900 / 60 = 65.
            var skorAkhlah = (totalNilaiAkhlah * 100) / (totalSoalAkhlah == 0 ? 1 : totalSoalAkhlah);
            var skorTKD = (totalNilaiTKD * 100) / (totalSoalTKD == 0 ? 1 : totalSoalTKD);
            var skorWawasan = (totalNilaiWawasan * 100) / (totalSoalWawasan == 0 ? 1 : totalSoalWawasan);

            // The weights are 50% Akhlak, 40% TKD and 10% Wawasan. Example: 65, 60 and 50 give
            // 32.5 + 24 + 5 = 61.5.
            var skorAkhir = (skorAkhlah * 0.5) + (skorTKD * 0.4) + (skorWawasan * 0.1);
            return new List<double>() { skorAkhlah, skorTKD, skorAkhir, skorWawasan };
        }

        /// <summary>
        /// Learning Agility rows are matched by exact name, and all other rows count as English.
        /// NilaiAkhir is summed with nulls ignored, so an empty group sums to 0 and Value does not
        /// fail.
        /// </summary>
        private List<double> GetKaluklasiNilaiBUMNInggris(List<HasilTryoutDTO> records)
        {
            string learningAgility = "Learning Agility";
            var nilaiLearningAgility = records.Where(q => q.NamaPelajaran == learningAgility).Sum(q => q.NilaiAkhir);
            var nilaiBahasaInggris = records.Where(q => q.NamaPelajaran != learningAgility).Sum(q => q.NilaiAkhir);

            // Only a positive Learning Agility sum is halved; otherwise the score is 0.
            var skorLearningAgility = nilaiLearningAgility > 0 ? nilaiLearningAgility.Value / 2 : 0;
            var skorBahasaInggris = nilaiBahasaInggris.Value;

            // The total weights Learning Agility at 20% and English at 80%. Example: English 500
            // and a Learning Agility sum of 40 give 20, then 4 + 400 = 404.
            var skorAkhir = (skorLearningAgility * 0.2) + (skorBahasaInggris * 0.8);
            return new List<double>() { skorBahasaInggris, skorLearningAgility, skorAkhir };
        }

        private bool IsNilaiBUMNLolos(double nilaiAkhlak, double nilaiTKD, double nilaiWawasan)
        {
            // All three minimums must hold, and a score equal to its minimum passes. Example: 65,
            // 58 and 50 pass, but 64.9 Akhlak fails.
            return (nilaiAkhlak >= 65 && nilaiTKD >= 58 && nilaiWawasan >= 50);
        }

        private bool IsNilaiBUMNInggrisLolos(double nilaiBahasaInggris, double nilaiLearningAgility)
        {
            // Both minimums must hold: English at least 450 and halved Learning Agility at least
            // 16. Example: 500 and 20 pass.
            return (nilaiBahasaInggris >= 450 && nilaiLearningAgility >= 16);
        }
    }
}
