/*
 * Builds a member's sales dashboard and monthly purchase summaries from the "GLOBAL" database
 * using Dapper. GetDashboard reads the member's row from the VDashboard view. It then runs the
 * GetSummaryPembelian stored procedure for the current and previous month to fill income totals
 * and a three-way breakdown of this month's packages. GetSummaryPembelian runs the same procedure
 * for a caller-chosen month and year and totals it. Each method opens and disposes its own
 * connection.
 */
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        public DashboardGlobalDTO GetDashboard(CurrentUser currentUser)
        {
            using (IDbConnection conn = GetOpenConnection("GLOBAL"))
            {
                string queries = @"SELECT * FROM VDashboard where MemberID=@MemberID";
                var data = conn.QueryFirstOrDefault<DashboardGlobalDTO>(queries, new { MemberID = currentUser.MemberID });
                // If the view has no row for the member, a zeroed DTO is returned at once. No
                // stored procedure runs, so both recap lists stay unset on that path.
                if (data == null)
                {
                    return new DashboardGlobalDTO()
                    {
                        PendaftarBulanIni = 0,
                        PendaftarHariIni = 0,
                        PendaftarOnCheck = 0,
                        PendaftarSemua = 0,
                        PendapatanBulanIni = 0,
                        PendapatanBulanLalu = 0
                    };
                }
                // Local server time decides which calendar month counts as "this month" for both
                // income figures.
                var currentTime = DateTime.Now;
                var model = new
                {
                    Year = currentTime.Year,
                    Month = currentTime.Month,
                    MemberID = currentUser.MemberID
                };
                // The buffered result is kept as a list so the income sum and the category
                // breakdown below reuse the same rows without querying again.
                data.RekapPaketBulanIni = conn.Query<ViewDetailProgram>("[GetSummaryPembelian]", model, null, true, null, CommandType.StoredProcedure).ToList<ViewDetailProgram>();
                data.PendapatanBulanIni = data.RekapPaketBulanIni.Sum(x => x.Total);
                // The previous month wraps across the year boundary. For example, January 2024
                // queries Year 2023, Month 12, while May 2024 queries Year 2024, Month 4.
                if (currentTime.Month == 1)
                {
                    var preMonthModel = new
                    {
                        Year = currentTime.Year - 1,
                        Month = 12,
                        MemberID = currentUser.MemberID
                    };
                    data.PendapatanBulanLalu = conn.Query<ViewDetailProgram>("[GetSummaryPembelian]", preMonthModel, null, true, null, CommandType.StoredProcedure).Sum(x => x.Total);
                }
                else
                {
                    var preMonthModel = new
                    {
                        Year = currentTime.Year,
                        Month = currentTime.Month - 1,
                        MemberID = currentUser.MemberID
                    };
                    data.PendapatanBulanLalu = conn.Query<ViewDetailProgram>("[GetSummaryPembelian]", preMonthModel, null, true, null, CommandType.StoredProcedure).Sum(x => x.Total);
                }
                // Categories are exclusive by priority. A package with an online class counts only
                // under "Kelas Online", one with video but no online class only under "Video", and
                // a tryout only when neither other flag is set. Packages with none of the three
                // flags fall in no category, so the three totals can add up to less than
                // PendapatanBulanIni.
                data.RekapJenisBulanIni = new List<ViewDetailProgram>();
                data.RekapJenisBulanIni.Add(new ViewDetailProgram()
                {
                    Nama = "Kelas Online",
                    JumlahPendaftar = data.RekapPaketBulanIni.Where(x => x.AdaKelasOnline > 0).Sum(x => x.JumlahPendaftar),
                    Total = data.RekapPaketBulanIni.Where(x => x.AdaKelasOnline > 0).Sum(x => x.Total)
                });
                data.RekapJenisBulanIni.Add(new ViewDetailProgram()
                {
                    Nama = "Video",
                    JumlahPendaftar = data.RekapPaketBulanIni.Where(x => x.AdaKelasOnline == 0 && x.AdaVideo > 0).Sum(x => x.JumlahPendaftar),
                    Total = data.RekapPaketBulanIni.Where(x => x.AdaKelasOnline == 0 && x.AdaVideo > 0).Sum(x => x.Total)
                });
                data.RekapJenisBulanIni.Add(new ViewDetailProgram()
                {
                    Nama = "Tryout",
                    JumlahPendaftar = data.RekapPaketBulanIni.Where(x => x.AdaKelasOnline == 0 && x.AdaVideo == 0 && x.AdaTryout > 0).Sum(x => x.JumlahPendaftar),
                    Total = data.RekapPaketBulanIni.Where(x => x.AdaKelasOnline == 0 && x.AdaVideo == 0 && x.AdaTryout > 0).Sum(x => x.Total)
                });
                return data;
            }
        }

        /// <summary>
        /// Month and year go to the procedure as given, with no range check or wrap-around, and
        /// Total is the sum of the returned rows' Total values (0 when none).
        /// </summary>
        public async Task<SummaryPembelianDTO> GetSummaryPembelian(int month, int year, CurrentUser currentUser)
        {
            using (IDbConnection conn = GetOpenConnection("GLOBAL"))
            {
                var model = new
                {
                    Year = year,
                    Month = month,
                    MemberID = currentUser.MemberID
                };
                // Details and Total are built from this one materialised list, so they always
                // describe the same rows.
                var data = conn.Query<ViewDetailProgram>("[GetSummaryPembelian]", model, null, true, null, CommandType.StoredProcedure).ToList().ToList<ViewDetailProgram>();
                return new SummaryPembelianDTO()
                {
                    Details = data,
                    Total = data.Sum(x => x.Total)
                };
            }
        }
    }
}
