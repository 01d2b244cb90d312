/*
 * Serves authenticated report endpoints for exam results, psychotest scores, attendance summaries
 * and the "hitung cepat" (quick arithmetic) assessment. Most list actions follow one pattern:
 * start from a base predicate, AND in the client's Filters expression, run the synchronous manager
 * call on a thread-pool task, then wrap the records and totals in ApiResponse. Quick-arithmetic
 * scores from UjianManager take two paths: a formatted text message sent to a parent through
 * ClientService.WaBlasSendAsync, and a raw detail endpoint. ReportManager supplies the paged list
 * and the Excel export. The managers are created once per controller instance and shared by its
 * actions.
 */
using TELVILIO.API.Custom;
using TELVILIO.Addon.Global;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Handlers;
using TELVILIO.Common.Http;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace TELVILIO.API.Controllers
{
    /// <summary>
    /// Every action reads the caller through CustomAuthorize.GetCurrentUser and passes MemberID, or
    /// the whole user, down to the managers.
    /// </summary>
    [Authorize]
    public class ReportController : ApiController
    {
        readonly ReportManager reportManager;
        readonly CabangManager cabangManager;
        readonly string TELVILIOConnectionString;
        readonly string GlobalConnectionString;
        readonly MemberManager memberManager;
        readonly SiswaManager siswaManager;
        readonly AbsensiManager absensiManager;
        readonly UjianManager ujianManager;
        readonly WilayahManager wilayahManager;
        readonly PaketManager paketManager;
        /// <summary>
        /// Both connection strings are read from configuration. If either named entry is absent,
        /// ConnectionStrings returns null and construction throws, so the controller cannot be
        /// created without them.
        /// </summary>
        public ReportController()
        {
            reportManager = new ReportManager();
            cabangManager = new CabangManager();
            TELVILIOConnectionString = ConfigurationManager.ConnectionStrings["TELVILIOConnection"].ConnectionString;
            GlobalConnectionString = ConfigurationManager.ConnectionStrings["GlobalConnection"].ConnectionString;
            memberManager = new MemberManager();
            siswaManager = new SiswaManager();
            absensiManager = new AbsensiManager();
            ujianManager = new UjianManager();
            wilayahManager = new WilayahManager();
            paketManager = new PaketManager();
        }

        [Route("api/report/hasil-ujian"), HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GetHasilUjian([FromBody] ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<JadwalUjianDTO>>();
            // The base predicate keeps only rows with a positive CabangID. Every other condition
            // is ANDed onto it, so rows without a branch never appear, whatever the filters.
            Expression<Func<JadwalUjianDTO, bool>> where = c => c.CabangID > 0;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Callers with role code "C" are narrowed to their own branch. Other roles see every
            // branch that passes the filters.
            if (currentUser.RoleCode == "C")
            {
                where = where.And(x => x.CabangID == currentUser.CabangID);
            }
            // ToExpression turns the client's generic filter list into a predicate. A null result
            // means there is nothing to add, and the predicate is left unchanged.
            var wherex = value.Filters.ToExpression<JadwalUjianDTO>();
            if (wherex != null)
            {
                where = where.And(wherex);
            }
            if (value.CustomFilters != null && value.CustomFilters.Any())
            {
                // "jenis" is handled separately because its value is a list. Only IN and NOT IN
                // are recognised for it here.
                var listFilterJenis = value.CustomFilters.Where(x => x.Field == "jenis" && (x.Operator == "IN" || x.Operator == "NOT IN"));
                // Several jenis entries are all ANDed, so IN [1] together with IN [2] matches
                // nothing.
                foreach (var f in listFilterJenis)
                {
                    // Each element goes through Convert.ToInt32. A value that is not an enumerable
                    // of objects yields an empty list, and the filter is skipped. Example: [1, 3]
                    // with IN keeps rows whose Jenis is 1 or 3. A null Jenis counts as 0, so that
                    // row passes NOT IN [1, 3] but fails IN [1, 3].
                    var valueIn = (f.Value as IEnumerable<object>)?.Select(Convert.ToInt32).ToList() ?? new List<int>();
                    if (valueIn.Any())
                    {
                        where = f.Operator == "IN" ? where.And(q => valueIn.Contains(q.Jenis ?? 0)) : where.And(q => !valueIn.Contains(q.Jenis ?? 0));
                    }
                }
            }
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            // The manager call is synchronous, so it runs on a thread-pool task. Its out counts
            // are written into the captured locals before the task completes, so they hold their
            // values after the await.
            var data = await Task.Run(() =>
            {
                // Sort is passed as one string of column and direction; SortCol "Nama" with
                // SortDir "desc" becomes "Nama desc". Skip and PageSize select the page.
                return reportManager.GetByKeyword(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<JadwalUjianDTO>()
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered,
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<JadwalUjianDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("api/report/hasil-ujian/{id}"), HttpGet]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GetHasilUjianById(long id)
        {
            var resp = new ApiResponse<JadwalUjianDTO>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await Task.Run(() =>
            {
                // The record is returned as found. A null result still goes out with status 200
                // and "Success".
                return reportManager.GetById(id, currentUser.MemberID);
            });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<JadwalUjianDTO>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("api/report/hasil-ujian/siswa/{id}"), HttpGet]
        [ResponseType(typeof(ApiResponse<NilaiSiswaDTO>))]
        public async Task<IHttpActionResult> GetHasilUjianSiswaById(long id)
        {
            var resp = new ApiResponse<List<NilaiSiswaDTO>>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await Task.Run(() =>
            {
                // The list from GetNilaiSiswa is wrapped unchanged. An empty list is still
                // reported as "Success".
                return reportManager.GetNilaiSiswa(id, currentUser.MemberID);
            });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<List<NilaiSiswaDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("api/report/hasil-ujian/detail/{id}"), HttpGet]
        [ResponseType(typeof(ApiResponse<NilaiSiswaDTO>))]
        public async Task<IHttpActionResult> GetHasilUjianDetailById(long id)
        {
            var resp = new ApiResponse<List<NilaiSiswaDTO>>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var data = await Task.Run(() =>
            {
                // Same shape as the siswa endpoint above; only the manager query differs
                // (GetDetailNilai).
                return reportManager.GetDetailNilai(id, currentUser.MemberID);
            });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<List<NilaiSiswaDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("api/report/psd/pskiotest/{id}"), HttpGet]
        public async Task<IHttpActionResult> GetTempNilaiPsikotestPsd(int id)
        {
            var resp = new ApiResponse<List<TempNilaiPsikotestPsd>>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // A ReportGlobalManager on the global connection serves this report. Inside this
            // method, the local named reportManager hides the field of the same name.
            var reportManager = new ReportGlobalManager(GlobalConnectionString);
            // This manager call is already asynchronous, so it is awaited directly rather than
            // wrapped in Task.Run, and it receives the full current user.
            var data = await reportManager.GetTempNilaiPsikotestPsd(id, currentUser);
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = data;
            return new IDEActionResult<ApiResponse<List<TempNilaiPsikotestPsd>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("api/report/notification-hitung-cepat"), HttpPost]
        public async Task<IHttpActionResult> NotificationHitungCepat([FromBody] ReportHitungCepatRequestDto request)
        {
            var resp = new ApiResponse();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Member and student are loaded before checking for scores. The member supplies the
            // sending token. The student supplies the names, school, voucher prefix and parent's
            // number used in the message. SiswaID falls back to 0 when the caller has none.
            var em = memberManager.GetById(currentUser.MemberID);
            var siswa = siswaManager.GetById(currentUser.SiswaID.GetValueOrDefault(), currentUser.MemberID);
            var ujianManager = new UjianManager();
            // This query is the one the hitung-cepat-detail endpoint returns. An empty list skips
            // straight to the failure response at the end.
            var getDataResult = ujianManager.GetDetailNilaiHitungCepat(request, currentUser);

            if (getDataResult.Count > 0)
            {
                DateTime today = DateTime.Now;
                var culture = new CultureInfo("id-ID");
                // The weekday name comes from the id-ID culture and gets its first letter
                // upper-cased. It is then joined with day, month name and year.
                var day = culture.DateTimeFormat.GetDayName(today.DayOfWeek);
                day = char.ToUpper(day[0]) + day.Substring(1);
                string sendDate = string.Format("{0}, {1:dd MMMM yyyy}", day, today);
                // The time is the server's local clock formatted with a dot separator, followed by
                // the literal text "WIB". No time-zone conversion happens.
                string sendHour = string.Format("{0:HH.mm} WIB", today);
                string msg = "pagi";
                string parentName = siswa.NamaAyah;
                string siswaName = siswa.Nama;
                string school = siswa.AsalSekolah;
                string voucherCode = siswa.Prefix;
                // Each operation (ADD, MIN, MUL, DIV) keeps a status label, raw score and
                // right/wrong counts. An operation missing from the results leaves an empty status
                // and zeros in the message.
                string opADD = string.Empty;
                decimal scoreADD = 0;
                int countTrueADD = 0;
                int countFalseADD = 0;
                string opMIN = string.Empty;
                decimal scoreMIN = 0;
                int countTrueMIN = 0;
                int countFalseMIN = 0;
                string opMUL = string.Empty;
                decimal scoreMUL = 0;
                int countTrueMUL = 0;
                int countFalseMUL = 0;
                string opDIV = string.Empty;
                decimal scoreDIV = 0;
                int countTrueDIV = 0;
                int countFalseDIV = 0;
                // This default verdict is replaced below when any row falls into a "Gagap Hitung"
                // band.
                string eState = "*Lulus/Tuntas*. 👏";
                string eNotif = string.Empty;
                string infoHitung = string.Empty;
                bool isShowInfoHitung = false;

                // A synthetic "summary" row holds the averages over the real rows, and Average
                // skips null scores. It is appended so its band can also set isShowInfoHitung. Its
                // name matches no operation, so it never fills a message section.
                var nj = new JadwalUjianNilaiHitungCepatDTO()
                {
                    Nama = "summary",
                    Skor = getDataResult.Average(x => x.Skor),
                    PersentaseBenar = getDataResult.Average(x => x.PersentaseBenar)
                };

                getDataResult.Add(nj);
                foreach (var item in getDataResult)
                {
                    // The band uses the score rounded to two decimals with banker's rounding,
                    // while the message prints the unrounded score. Example: 1.499 rounds to 1.50,
                    // which is not below 1.5, so it lands in "Tuntas". 2.345 rounds to 2.34 and
                    // lands in "Gagap Hitung".
                    decimal skor = Math.Round(item.Skor.GetValueOrDefault(), 2);

                    string state = string.Empty;
                    // Bands are (0, 1.5) Excellent, [1.5, 2) Tuntas, then [2, 3), [3, 4) and [4,
                    // 5) for the three Gagap levels. A score of 0, a missing score, or 5 and above
                    // all fall to "Kritis". Every band from 2 upward, and the zero case, sets
                    // isShowInfoHitung.
                    if (skor < 1.5m && skor > 0m)
                    {
                        state = "🔵 *Excellent*";
                    }
                    else if (skor < 2 && skor > 0)
                    {
                        state = "🟢 *Tuntas*";
                    }
                    else if (skor < 3 && skor > 0)
                    {
                        state = "🟡 *Gagap Hitung*";
                        isShowInfoHitung = true;
                    }
                    else if (skor < 4 && skor > 0)
                    {
                        state = "🔴 *Gagap Hitung Berat*";
                        isShowInfoHitung = true;
                    }
                    else if (skor < 5 && skor > 0)
                    {
                        state = "🟤 *Gagap Hitung Akut*";
                        isShowInfoHitung = true;
                    }
                    else
                    {
                        state = "⚫ *Gagap Hitung Kritis*";
                        isShowInfoHitung = true;
                    }

                    // Names are compared lower-cased, so "Penjumlahan" and "PENJUMLAHAN" both fill
                    // the addition section. If two rows share a name, the later one overwrites the
                    // earlier.
                    if (item.Nama.ToLower().Equals("penjumlahan"))
                    {
                        opADD = state;
                        scoreADD = item.Skor.GetValueOrDefault();
                        countTrueADD = item.TotalBenar;
                        countFalseADD = item.TotalSalah;
                    }
                    else if (item.Nama.ToLower().Equals("pengurangan"))
                    {
                        opMIN = state;
                        scoreMIN = item.Skor.GetValueOrDefault();
                        countTrueMIN = item.TotalBenar;
                        countFalseMIN = item.TotalSalah;
                    }
                    else if (item.Nama.ToLower().Equals("perkalian"))
                    {
                        opMUL = state;
                        scoreMUL = item.Skor.GetValueOrDefault();
                        countTrueMUL = item.TotalBenar;
                        countFalseMUL = item.TotalSalah;
                    }
                    else if (item.Nama.ToLower().Equals("pembagian"))
                    {
                        opDIV = state;
                        scoreDIV = item.Skor.GetValueOrDefault();
                        countTrueDIV = item.TotalBenar;
                        countFalseDIV = item.TotalSalah;
                    }
                }
                // One flagged row, including the summary row, switches the overall verdict to
                // "Gagap Hitung" and adds the explanatory paragraph.
                if (isShowInfoHitung)
                {
                    eState = "*Gagap Hitung*";
                    infoHitung = " dan belum menguasai operasi dasar dengan baik.";
                    eNotif = "\nJika Ananda *Gagap Hitung*, maka akan berdampak pada kurangnya rasa percaya diri terhadap soal matematika & eksak, pelan dalam menyelesaikan soal sehingga nilai hasil ujian menjadi kurang maksimal. Jika ini dibiarkan berlarut, akan terbawa ke jenjang pendidikan berikutnya 🙏\r\n";
                }

                // The greeting follows the server hour: 5–11 Pagi, 12–14 Siang, 15–17 Sore, and
                // otherwise (18 through 4) Malam. For example, 14:30 gives "Siang". The initial
                // "pagi" is always overwritten.
                if (today.Hour >= 5 && today.Hour < 12)
                {
                    msg = "Pagi";
                }
                else if (today.Hour >= 12 && today.Hour < 15)
                {
                    msg = "Siang";
                }
                else if (today.Hour >= 15 && today.Hour < 18)
                {
                    msg = "Sore";
                }
                else
                {
                    msg = "Malam";
                }

                // In this verbatim interpolated string, line breaks and spacing are sent exactly
                // as laid out. Asterisks wrap words as emphasis markers in the sent text.
                string reportText = $@"
Selamat {msg} Bapak/Ibu *{parentName}*,

Mohon izin menyampaikan hasil Assessment Hitung Cepat Ananda *{siswaName}*.

🔠 Kode Voucher: *{voucherCode}*
🏫 Asal Sekolah/Kelas: {school}
📆 Dilaksanakan pada: {sendDate}
🕒 Waktu: {sendHour}

📊 *HASIL ASSESSMENT HITUNG CEPAT*

*Penjumlahan* ➕
Status: {opADD}
Kecepatan: {scoreADD} operasi/detik
Jumlah Benar: {countTrueADD}
Jumlah Salah: {countFalseADD}

*Pengurangan* ➖
Status: {opMIN}
Kecepatan: {scoreMIN} operasi/detik
Jumlah Benar: {countTrueMIN}
Jumlah Salah: {countFalseMIN}

*Perkalian* ✖
Status: {opMUL}
Kecepatan: {scoreMUL} operasi/detik
Jumlah Benar: {countTrueMUL}
Jumlah Salah: {countFalseMUL}

*Pembagian* ➗
Status: {opDIV}
Kecepatan: {scoreDIV} operasi/detik
Jumlah Benar: {countTrueDIV}
Jumlah Salah: {countFalseDIV}

Dengan hasil tersebut, ananda termasuk dalam kategori {eState} {infoHitung} 
{eNotif}
Kami sangat menyarankan Bapak/Ibu mengikuti sesi konsultasi gratis untuk memahami lebih lanjut hasil Ananda dan langkah perbaikannya.

📲 Klik untuk konsultasi: wa.me/620000000000

Terima kasih atas perhatian dan kerja samanya.

Salam hangat,  
Tim Support Hitung Cepat  
support.example
";

                // The message goes to the student's WaAyah number using the member's WaBlasToken.
                // Success is reported as soon as the await completes.
                var clientService = new ClientService();
                await clientService.WaBlasSendAsync(siswa.WaAyah, reportText, null, em.WaBlasToken);
                resp.StatusCode = (int)HttpStatusCode.OK;
                resp.Message = "Berhasil mengirim pesan hasil assessment.";
                return new IDEActionResult<ApiResponse>(Request, resp, HttpStatusCode.OK);
            }
            // With no scores, the body carries 500 and an explanatory message while the HTTP
            // status stays 200. Clients must therefore read StatusCode in the body.
            resp.StatusCode = (int)HttpStatusCode.InternalServerError;
            resp.Message = "Nilai tidak ditemukan atau bukan pengerjaan pertama";
            return new IDEActionResult<ApiResponse>(Request, resp, HttpStatusCode.OK);
        }


        [Route("api/report/weekly-attendance"), HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GetWeeklyAttendance([FromBody] AbsensiReportRequest value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Attendance starts from an always-true predicate, so only the client filters narrow
            // it. No branch scoping is applied here.
            Expression<Func<AbsensiViewDTO, bool>> where = c => true;

            var wherex = value.Filters.ToExpression<AbsensiViewDTO>();
            if (wherex != null)
            {
                where = where.And(wherex);
            }

            var results = new ApiResponse<ApiResponseList<AbsensiReportDTO>>()
            {
                StatusCode = (int)HttpStatusCode.OK,
                Message = "Success",
                Data = new ApiResponseList<AbsensiReportDTO>()
                {
                    Records = absensiManager.GetAttendanceReportWeekly(where, value.StartDate, value.EndDate, currentUser.MemberID, 7)
                }
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<AbsensiReportDTO>>>(Request, results, HttpStatusCode.OK);
        }

        [Route("api/report/monthly-attendance"), HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GetMonthlyAttendance([FromBody] AbsensiReportRequest value)
        {
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            Expression<Func<AbsensiViewDTO, bool>> where = c => true;

            var wherex = value.Filters.ToExpression<AbsensiViewDTO>();
            if (wherex != null)
            {
                where = where.And(wherex);
            }

            var results = new ApiResponse<ApiResponseList<AbsensiReportDTO>>()
            {
                StatusCode = (int)HttpStatusCode.OK,
                Message = "Success",
                Data = new ApiResponseList<AbsensiReportDTO>()
                {
                    Records = absensiManager.GetAttendanceReportMonthly(where, value.StartDate, value.EndDate, currentUser.MemberID, 7)
                }
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<AbsensiReportDTO>>>(Request, results, HttpStatusCode.OK);
        }

        [Route("api/report/hitung-cepat"), HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<IHttpActionResult> GetReportHitungCepat(ApiRequestList value)
        {
            var resp = new ApiResponse<ApiResponseList<ReportHitungCepatDto>>();
            // The always-true base means the list is limited only by the filters, the free-text
            // Keyword and whatever the manager applies for the member.
            Expression<Func<ReportHitungCepatDto, bool>> where = c => true;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var wherex = value.Filters.ToExpression<ReportHitungCepatDto>();
            if (wherex != null)
            {
                where = where.And(wherex);
            }
            int totalRecords = 0;
            int totalRecordsFiltered = 0;
            var data = await Task.Run(() =>
            {
                // Keyword goes to the manager alongside the predicate. Paging, the sort string and
                // the out totals work as in the exam-results list.
                return reportManager.GetReportHitungCepat(where, value.SortCol + " " + value.SortDir, value.Skip, value.PageSize, value.Keyword, currentUser.MemberID, out totalRecords, out totalRecordsFiltered);
            });
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = new ApiResponseList<ReportHitungCepatDto>()
            {
                Records = data,
                PageIndex = value?.PageIndex ?? 0,
                PageSize = value?.PageSize ?? 0,
                TotalRecords = totalRecords,
                TotalRecordsFiltered = totalRecordsFiltered,
            };
            return new IDEActionResult<ApiResponse<ApiResponseList<ReportHitungCepatDto>>>(Request, resp, HttpStatusCode.OK);
        }

        /// <summary>
        /// The "~" prefix makes this an absolute route. FromUri binds the request fields from the
        /// query string.
        /// </summary>
        [Route("~/api/report/hitung-cepat-detail"), HttpGet]
        [ResponseType(typeof(ApiResponse<UjianDTO>))]
        public async Task<IHttpActionResult> GetNilaiHitungCepatDetail([FromUri] ReportHitungCepatRequestDto request)
        {
            var resp = new ApiResponse<List<JadwalUjianNilaiHitungCepatDTO>>();
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            // Rows are returned as the manager builds them, without the summary row or the bands
            // added by the notification endpoint.
            var getDataResult = ujianManager.GetDetailNilaiHitungCepat(request, currentUser);
            resp.StatusCode = (int)HttpStatusCode.OK;
            resp.Message = "Success";
            resp.Data = getDataResult;
            return new IDEActionResult<ApiResponse<List<JadwalUjianNilaiHitungCepatDTO>>>(Request, resp, HttpStatusCode.OK);
        }

        [Route("api/report/hitung-cepat/export"), HttpPost]
        [ResponseType(typeof(ApiResponse<JadwalUjianDTO>))]
        public async Task<HttpResponseMessage> ExportReportHitungCepat([FromBody] ApiRequestList value)
        {
            Expression<Func<ReportHitungCepatDto, bool>> where = c => true;
            var currentUser = CustomAuthorize.GetCurrentUser(ActionContext);
            var wherex = value.Filters.ToExpression<ReportHitungCepatDto>();
            if (wherex != null)
            {
                where = where.And(wherex);
            }
            var data = await Task.Run(() =>
            {
                // Every matching row is fetched without paging, each with its per-operation Detail
                // list, for export.
                return reportManager.GetAllDetailNilaiHitungCepat(where, value.Keyword, currentUser.MemberID, currentUser);
            });
            var excelRows = new Dictionary<string, string>();
            // filters keeps the first non-null entry per field name and drives the label lookups
            // below.
            var filters = value.Filters.Where(f => f.Value != null).GroupBy(f => f.Field).ToDictionary(g => g.Key, g => g.First());

            // excelRows collects every non-null filter that uses one of the four operators, keyed
            // by field. A repeated field overwrites earlier ones, so here the last value wins,
            // while filters above keeps the first.
            foreach (var filter in value.Filters.Where(q => new[] { "CONTAINS", "<=", ">=", "=" }.Contains(q.Operator) && q.Value != null))
            {
                excelRows[filter.Field] = filter.Value.ToString();
            }

            // Known ID fields are swapped for readable labels. The lookup uses filters, so it runs
            // even when the field's operator was not one of the four; Remove then has nothing to
            // delete. Convert.ToInt32 throws on a non-numeric value.
            if (filters.TryGetValue("provinsiID", out var provinsiFilter))
            {
                var provinsiName = wilayahManager.GetById(Convert.ToInt32(provinsiFilter.Value));
                excelRows["Provinsi"] = provinsiName.Nama;

                excelRows.Remove("provinsiID");
            }

            if (filters.TryGetValue("kodeVoucher", out var kodeVoucher))
            {
                excelRows["Kode Voucher"] = kodeVoucher.Value.ToString();
                excelRows.Remove("kodeVoucher");
            }
            
            if (filters.TryGetValue("paketID", out var paketId))
            {
                // The package lookup is scoped to the caller's member ID, unlike the province
                // lookup above.
                var paket = paketManager.GetById(Convert.ToInt32(paketId.Value), currentUser.MemberID);
                excelRows["Paket"] = paket.Nama;
                excelRows.Remove("paketID");
            }

            var handler = new ExcelHandler();
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            // Scores are picked by exact, case-sensitive operation names, so a missing or
            // differently cased name leaves that column null. This differs from the lower-cased
            // matching in the notification endpoint.
            byte[] bytes = handler.GenerateReportHitungCepat(data.Select(s => new ExcelHitungCepatRow
            {
                Name = s.NamaSiswa,
                Penjumlahan = s.Detail.FirstOrDefault(q=>q.Nama == "Penjumlahan")?.Skor,
                Pengurangan = s.Detail.FirstOrDefault(q=>q.Nama == "Pengurangan")?.Skor,   
                Perkalian = s.Detail.FirstOrDefault(q=>q.Nama == "Perkalian")?.Skor,
                Pembagian = s.Detail.FirstOrDefault(q=>q.Nama == "Pembagian")?.Skor,
            }).ToList(), excelRows);
            // The bytes go back as a generic binary attachment named "Excel" with no extension.
            // The MemoryStream belongs to the StreamContent, which disposes it with the response.
            var stream = new MemoryStream(bytes);
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
            result.Content.Headers.ContentDisposition.FileName = "Excel";
            return result;
        }
    }
}
