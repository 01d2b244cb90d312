/*
 * Reads and writes Absensi attendance rows through one TELVILIOEntities context per manager
 * instance, and builds weekly and monthly attendance reports. All() is the shared query: it
 * left-joins each Absensi to its Siswa, Pengajar and User and projects an AbsensiViewDTO, which
 * the lookups, keyword search and reports filter further. Create, CreateHadir, Update and a
 * successful CheckOut save at once, while Delete only marks the row and needs Save afterwards.
 * Report dates are shifted from UTC by a whole-hour timeZone before days are grouped into
 * Monday-to-Sunday weeks or calendar months.
 */
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using System;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace TELVILIO.Manager
{
    public class AbsensiManager
    {
        /// <summary>
        /// One context per manager; every query and every pending change, such as a Delete, shares
        /// it until SaveChanges runs.
        /// </summary>
        private readonly TELVILIOEntities context;

        /// <summary>
        /// Month names indexed by Month - 1 for report labels.
        /// </summary>
        private static readonly string[] NamaBulan = { "Januari", "Februari", "Maret", "April", "Mei", "Juni", "Juli", "Agustus", "September", "Oktober", "November", "Desember" };

        public AbsensiManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// Get all data as queryable; every Absensi row is a presence (Hadir) record
        /// </summary>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public IQueryable<AbsensiViewDTO> All(int memberID)
        {
            // Fallback date for rows with neither CheckIn nor CreatedDate, so Tanggal always has a
            // value.
            var tanggalKosong = new DateTime(1900, 1, 1);

            // Each "from ... DefaultIfEmpty()" is a left join, so an Absensi without a matching
            // Siswa, Pengajar or User still appears, with nulls from the missing side.
            return from a in context.Absensis
                   from s in context.Siswas.Where(w => w.SiswaID == a.SiswaID).DefaultIfEmpty()
                   from p in context.Pengajars.Where(w => w.UserID == a.UserID).DefaultIfEmpty()
                   from u in context.Users.Where(w => w.UserID == a.UserID).DefaultIfEmpty()
                   where a.MemberID == memberID
                   select new AbsensiViewDTO
                   {
                       // Nama falls back from Siswa to Pengajar to the User's Username, and Email
                       // from Siswa to Pengajar. The projection runs as SQL, so a missing joined
                       // row yields null rather than an exception.
                       AbsensiID = a.AbsensiID,
                       SiswaID = a.SiswaID,
                       MemberID = a.MemberID,
                       UserID = a.UserID,
                       CheckIn = a.CheckIn,
                       CheckOut = a.CheckOut,
                       Duration = a.Duration,
                       JadwalStreamingID = a.JadwalStreamingID,
                       Nama = s.Nama ?? p.Nama ?? u.Username,
                       Username = u.Username,
                       Email = s.Email ?? p.Email,
                       KelasNama = s.KelasSesi.Kela.Nama,
                       Tanggal = a.CheckIn ?? a.CreatedDate ?? tanggalKosong,
                       Tipe = (int)AbsensiTipeEnum.Hadir,
                       TipeNama = nameof(AbsensiTipeEnum.Hadir),
                       RoleID = u.RoleID,
                       CreatedDate = a.CreatedDate,
                       CreatedBy = a.CreatedBy,
                       UpdatedDate = a.UpdatedDate,
                       UpdatedBy = a.UpdatedBy
                   };
        }

        /// <summary>
        /// Insert new Absensi
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Create(AbsensiCreateDTO value)
        {
            // A UserID of 0 with a SiswaID is replaced by that siswa's UserID. If no siswa
            // matches, FirstOrDefault returns the default value.
            var userID = value.UserID;
            if (userID == 0 && value.SiswaID.HasValue)
            {
                userID = context.Siswas.Where(x => x.SiswaID == value.SiswaID).Select(x => x.UserID).FirstOrDefault();
            }

            // Duration is taken from value when given. Otherwise it is the whole minutes between
            // CheckIn and CheckOut, or null when either is missing.
            var absensi = new Absensi
            {
                UserID = userID,
                SiswaID = value.SiswaID,
                MemberID = value.MemberID,
                CheckIn = value.CheckIn,
                CheckOut = value.CheckOut,
                Duration = value.Duration ?? GetDuration(value.CheckIn, value.CheckOut),
                JadwalStreamingID = value.JadwalStreamingID,
                CreatedBy = value.CreatedBy,
                CreatedDate = DateTime.UtcNow
            };

            context.Absensis.Add(absensi);
            // Returns the number of rows SaveChanges wrote, which is 1 for this single insert.
            return context.SaveChanges();
        }

        /// <summary>
        /// Check-in (hadir) for the given user/siswa, or for the current user when the request leaves them empty
        /// </summary>
        /// <param name="value"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        public int CreateHadir(AbsensiCheckInDTO value, CurrentUser currentUser)
        {
            // A missing CheckIn defaults to the current UTC time.
            var checkIn = value.CheckIn ?? DateTime.UtcNow;
            // The request's SiswaID is used when it is positive; otherwise the current user's
            // SiswaID is used, which may be null.
            int? siswaID = value.SiswaID > 0 ? value.SiswaID : currentUser.SiswaID;
            var userID = value.UserID;
            // Without a UserID, a positive request SiswaID is resolved to that siswa's UserID.
            // Otherwise the current user's UserID is used, or 0 if it is null.
            if (userID == 0)
            {
                userID = value.SiswaID > 0
                    ? context.Siswas.Where(x => x.SiswaID == value.SiswaID).Select(x => x.UserID).FirstOrDefault()
                    : currentUser.UserID.GetValueOrDefault();
            }

            // Only one check-in is allowed per user, member and JadwalStreamingID on the calendar
            // day of checkIn. A check-in at 23:30 and another at 00:10 fall on different days, so
            // both succeed.
            var tanggal = checkIn.Date;
            var besok = tanggal.AddDays(1);
            var exist = context.Absensis.Any(x => x.UserID == userID
                                                && x.MemberID == currentUser.MemberID
                                                && x.JadwalStreamingID == value.JadwalStreamingID
                                                && x.CheckIn >= tanggal && x.CheckIn < besok);
            if (exist)
            {
                // Throws rather than returning 0, so the caller receives this message for a
                // duplicate check-in.
                throw new ApiException("Kamu sudah melakukan absensi hari ini.");
            }

            var absensi = new Absensi
            {
                UserID = userID,
                SiswaID = siswaID,
                MemberID = currentUser.MemberID,
                CheckIn = checkIn,
                JadwalStreamingID = value.JadwalStreamingID,
                CreatedBy = currentUser.UserID,
                CreatedDate = DateTime.UtcNow
            };

            context.Absensis.Add(absensi);
            return context.SaveChanges();
        }

        /// <summary>
        /// Check-out; returns 0 when the record does not exist or is already checked out
        /// </summary>
        /// <param name="value"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public int CheckOut(AbsensiCheckOutDTO value, int userID)
        {
            Absensi absensi = context.Absensis.Find(value.AbsensiID);

            // Returns 0 both for an unknown ID and for a row already checked out, so a repeated
            // check-out leaves the first CheckOut in place.
            if (absensi == null || absensi.CheckOut.HasValue)
            {
                return 0;
            }

            var checkOut = value.CheckOut ?? DateTime.UtcNow;
            absensi.CheckOut = checkOut;
            // Duration is measured from the stored CheckIn: a check-in at 08:00 and check-out at
            // 10:45 give 165. A null CheckIn leaves Duration null unless value supplies one.
            absensi.Duration = value.Duration ?? GetDuration(absensi.CheckIn, checkOut);
            absensi.UpdatedBy = userID;
            absensi.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// Update Absensi
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Update(AbsensiUpdateDTO value)
        {
            Absensi absensi = context.Absensis.Find(value.AbsensiID);

            if (absensi == null)
            {
                throw new ApiException($"Data with id:{value.AbsensiID} does not exists");
            }

            // SiswaID changes only when a positive value is sent; null times keep their stored
            // values.
            if (value.SiswaID > 0)
            {
                absensi.SiswaID = value.SiswaID;
            }
            absensi.CheckIn = value.CheckIn ?? absensi.CheckIn;
            absensi.CheckOut = value.CheckOut ?? absensi.CheckOut;
            // Duration falls back in order: the explicit value, then the minutes between the
            // merged CheckIn and CheckOut, then the stored Duration when either time is still
            // missing.
            absensi.Duration = value.Duration ?? GetDuration(absensi.CheckIn, absensi.CheckOut) ?? absensi.Duration;
            absensi.UpdatedBy = value.UpdatedBy;
            absensi.UpdatedDate = DateTime.UtcNow;

            return context.SaveChanges();
        }

        /// <summary>
        /// Deletion method for given ID, saved by Save()
        /// </summary>
        /// <param name="id"></param>
        public void Delete(long id)
        {
            Absensi absensi = context.Absensis.Find((int)id);

            if (absensi == null)
            {
                throw new ApiException($"Data with id:{id} does not exists");
            }

            // Only marks the row for removal in the context; nothing is written until Save is
            // called.
            context.Absensis.Remove(absensi);
        }

        /// <summary>
        /// Get Absensi By ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="memberID"></param>
        /// <returns></returns>
        public AbsensiViewDTO GetById(long id, int memberID)
        {
            // Returns null when no row of this MemberID has the given id.
            return All(memberID).Where(c => c.AbsensiID == id).FirstOrDefault();
        }

        /// <summary>
        /// Absensi of a siswa from startDate to endDate (both days included, UTC)
        /// </summary>
        public List<AbsensiViewDTO> GetBySiswaAndDateRange(int siswaID, DateTime startDate, DateTime endDate, int memberID)
        {
            // Both end days count: selesai is the day after endDate and is compared with <, so
            // check-ins late on endDate are included.
            var mulai = startDate.Date;
            var selesai = endDate.Date.AddDays(1);

            return All(memberID)
                .Where(x => x.SiswaID == siswaID && x.CheckIn >= mulai && x.CheckIn < selesai)
                .OrderBy(x => x.CheckIn)
                .ToList();
        }

        /// <summary>
        /// Latest absensi of a siswa today (UTC day, as AbsensiTokenManager checks out)
        /// </summary>
        public AbsensiViewDTO GetTodayAttendance(int siswaID, int memberID)
        {
            // Uses the UTC day. At UTC+7, a check-in at 06:00 local time is 23:00 UTC of the
            // previous day, so it is not today's row.
            var today = DateTime.UtcNow.Date;
            var tomorrow = today.AddDays(1);

            return All(memberID)
                .Where(x => x.SiswaID == siswaID && x.CheckIn >= today && x.CheckIn < tomorrow)
                .OrderByDescending(x => x.CheckIn)
                .FirstOrDefault();
        }

        /// <summary>
        /// Count absensi of a user (per jadwal streaming)
        /// </summary>
        public int Count(int? userID, int? siswaID, int memberID, int? jadwalStreamingID)
        {
            // Counts every matching row, not distinct days.
            return context.Absensis
                .Where(x => x.UserID == userID && x.SiswaID == siswaID && x.MemberID == memberID
                       && x.JadwalStreamingID == jadwalStreamingID).Count();
        }

        /// <summary>
        /// Get Absensi Filtered With Keyword
        /// </summary>
        /// <param name="where"></param>
        /// <param name="order"></param>
        /// <param name="skip"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <param name="memberID"></param>
        /// <param name="totalRecords"></param>
        /// <param name="totalRecordsFiltered"></param>
        /// <returns></returns>
        public List<AbsensiViewDTO> GetByKeyword(Expression<Func<AbsensiViewDTO, bool>> where,
                                                  string order,
                                                  int skip,
                                                  int pageSize,
                                                  string keyword,
                                                  int memberID,
                                                  out int totalRecords,
                                                  out int totalRecordsFiltered)
        {
            // TotalRecords counts all of the member's rows before the where expression and the
            // keyword are applied.
            totalRecords = All(memberID).Count();
            var find = where == null ? All(memberID) : All(memberID).Where(where);

            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword search covers Nama and Username only.
                find = find.Where(x => x.Nama.Contains(keyword) || x.Username.Contains(keyword));
            }
            totalRecordsFiltered = find.Count();

            // order is a Dynamic LINQ ordering string such as "Tanggal desc"; when it is blank,
            // the newest Tanggal comes first.
            if (!string.IsNullOrWhiteSpace(order))
            {
                find = find.OrderBy(order);
            }
            else
            {
                find = find.OrderByDescending(c => c.Tanggal);
            }

            // Paging is applied last, after filtering and ordering.
            return find.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// Weekly attendance report (weeks Monday - Sunday, in local time UTC+timeZone)
        /// </summary>
        public List<AbsensiReportDTO> GetAttendanceReportWeekly(Expression<Func<AbsensiViewDTO, bool>> where, DateTime? startDate, DateTime? endDate, int memberID, int timeZone)
        {
            // Today in local time is UTC now plus timeZone hours, with Kind cleared so it compares
            // as a plain date.
            var today = DateTime.SpecifyKind(DateTime.UtcNow.AddHours(timeZone).Date, DateTimeKind.Unspecified);
            // The default start is the Monday of the current local week. (DayOfWeek + 6) % 7 is
            // the number of days since Monday: Wednesday (3) gives 2, and Sunday (0) gives 6.
            var mulai = (startDate ?? today.AddDays(-(((int)today.DayOfWeek + 6) % 7))).Date;
            var selesai = (endDate ?? today).Date;

            // Each period starts on the Monday of a check-in's local day and ends six days later,
            // on Sunday.
            return GetAttendanceReport(where, mulai, selesai, memberID, timeZone,
                tanggal => tanggal.AddDays(-(((int)tanggal.DayOfWeek + 6) % 7)),
                awal => awal.AddDays(6),
                true);
        }

        /// <summary>
        /// Monthly attendance report (in local time UTC+timeZone)
        /// </summary>
        public List<AbsensiReportDTO> GetAttendanceReportMonthly(Expression<Func<AbsensiViewDTO, bool>> where, DateTime? startDate, DateTime? endDate, int memberID, int timeZone)
        {
            var today = DateTime.SpecifyKind(DateTime.UtcNow.AddHours(timeZone).Date, DateTimeKind.Unspecified);
            // The default start is the first day of the current local month.
            var mulai = (startDate ?? new DateTime(today.Year, today.Month, 1)).Date;
            var selesai = (endDate ?? today).Date;

            // A month ends on the day before the next month's first day, so February of a leap
            // year ends on the 29th.
            return GetAttendanceReport(where, mulai, selesai, memberID, timeZone,
                tanggal => new DateTime(tanggal.Year, tanggal.Month, 1),
                awal => awal.AddMonths(1).AddDays(-1),
                false);
        }

        /// <summary>
        /// Attendance per user and period: Hadir = days with a check-in; effective days are the days
        /// of the period inside [mulai, selesai] except Sundays and JadwalLibur; Alpha = effective days not present
        /// </summary>
        private List<AbsensiReportDTO> GetAttendanceReport(Expression<Func<AbsensiViewDTO, bool>> where,
                                                          DateTime mulai,
                                                          DateTime selesai,
                                                          int memberID,
                                                          int timeZone,
                                                          Func<DateTime, DateTime> awalPeriode,
                                                          Func<DateTime, DateTime> akhirPeriode,
                                                          bool mingguan)
        {
            var result = new List<AbsensiReportDTO>();
            // Kind is cleared on both bounds so they compare with the Unspecified local dates
            // built below.
            mulai = DateTime.SpecifyKind(mulai, DateTimeKind.Unspecified);
            selesai = DateTime.SpecifyKind(selesai, DateTimeKind.Unspecified);
            // An inverted range returns an empty list.
            if (selesai < mulai)
            {
                return result;
            }

            // Local day bounds are turned into UTC for the CheckIn filter. With timeZone 7, mulai
            // starts at 17:00 UTC of the day before, and selesaiUtc is the local midnight after
            // selesai.
            var mulaiUtc = mulai.AddHours(-timeZone);
            var selesaiUtc = selesai.AddDays(1).AddHours(-timeZone);

            var find = where == null ? All(memberID) : All(memberID).Where(where);
            // Only the fields needed for grouping are fetched; all further work runs in memory.
            var rows = find
                .Where(x => x.CheckIn >= mulaiUtc && x.CheckIn < selesaiUtc)
                .Select(x => new { x.UserID, x.SiswaID, x.Nama, x.KelasNama, x.RoleID, x.CheckIn })
                .ToList();

            // Holidays are matched by date with the time dropped, over the whole local range.
            var akhirLibur = selesai.AddDays(1);
            var libur = new HashSet<DateTime>(context.JadwalLiburs
                .Where(x => x.MemberID == memberID && x.Tanggal >= mulai && x.Tanggal < akhirLibur)
                .Select(x => x.Tanggal)
                .ToList()
                .Select(x => x.Date));

            // Each check-in is shifted to local time and grouped by UserID, SiswaID and the period
            // start of its local day.
            var groups = rows
                .Select(x => new { Row = x, Lokal = x.CheckIn.Value.AddHours(timeZone) })
                .GroupBy(x => new { x.Row.UserID, x.Row.SiswaID, Periode = awalPeriode(x.Lokal.Date) });

            // Rows are produced only for user-period pairs with at least one check-in, so a user
            // absent for a whole period gets no Alpha row for it.
            foreach (var group in groups)
            {
                // The first and last periods are clipped to mulai and selesai, so a partial week
                // or month counts only days inside the range.
                var periodeMulai = group.Key.Periode < mulai ? mulai : group.Key.Periode;
                var periodeAkhir = akhirPeriode(group.Key.Periode);
                if (periodeAkhir > selesai)
                {
                    periodeAkhir = selesai;
                }

                var hariEfektif = new List<DateTime>();
                // Effective days leave out Sundays and holidays: a full Monday-to-Sunday week with
                // one holiday has 5.
                for (var tanggal = periodeMulai; tanggal <= periodeAkhir; tanggal = tanggal.AddDays(1))
                {
                    if (tanggal.DayOfWeek != DayOfWeek.Sunday && !libur.Contains(tanggal))
                    {
                        hariEfektif.Add(tanggal);
                    }
                }

                // TotalHadir counts distinct local days with a check-in, Sundays and holidays
                // included, while Alpha and the percentage use effective days only. Present on 4
                // of 5 effective days plus one Sunday gives Hadir 5, Alpha 1 and 80.
                var hariHadir = group.Select(x => x.Lokal.Date).Distinct().ToList();
                var hadirEfektif = hariHadir.Count(x => hariEfektif.Contains(x));
                // Nama, KelasNama and RoleID come from the group's first row, and Checkin is its
                // latest check-in.
                var first = group.First().Row;
                var checkin = group.Max(x => x.Row.CheckIn);

                result.Add(new AbsensiReportDTO
                {
                    UserID = group.Key.UserID,
                    SiswaID = group.Key.SiswaID,
                    Nama = first.Nama,
                    KelasNama = first.KelasNama,
                    RoleID = first.RoleID,
                    TotalHadir = hariHadir.Count,
                    TotalAlpha = hariEfektif.Count - hadirEfektif,
                    TotalSakit = 0,
                    TotalIzin = 0,
                    PersentaseKehadiran = hariEfektif.Count > 0 ? Math.Round(hadirEfektif * 100.0 / hariEfektif.Count, 2) : 0,
                    Checkin = checkin,
                    CheckinLocal = checkin?.AddHours(timeZone),
                    Month = periodeMulai.Month,
                    MonthName = NamaBulan[periodeMulai.Month - 1],
                    Year = periodeMulai.Year,
                    WeekStart = mingguan ? periodeMulai : default(DateTime),
                    WeekEnd = mingguan ? periodeAkhir : default(DateTime),
                    WeekDescription = mingguan ? $"{periodeMulai.Day} {NamaBulan[periodeMulai.Month - 1]} {periodeMulai.Year} - {periodeAkhir.Day} {NamaBulan[periodeAkhir.Month - 1]} {periodeAkhir.Year}" : null
                });
            }

            // Sorted by year, month, week start and name. In monthly reports WeekStart is the
            // default value, so it does not affect the order there.
            return result.OrderBy(x => x.Year).ThenBy(x => x.Month).ThenBy(x => x.WeekStart).ThenBy(x => x.Nama).ToList();
        }

        /// <summary>
        /// Returns whole minutes, truncated toward zero, so 90.9 minutes gives 90. A CheckOut
        /// before CheckIn gives a negative value, and a missing time gives null.
        /// </summary>
        private static int? GetDuration(DateTime? checkIn, DateTime? checkOut)
        {
            if (!checkIn.HasValue || !checkOut.HasValue)
            {
                return null;
            }

            return (int)(checkOut.Value - checkIn.Value).TotalMinutes;
        }

        /// <summary>
        /// Save changes
        /// </summary>
        /// <returns></returns>
        public int Save()
        {
            // Commits pending changes in the shared context, such as a Delete.
            return context.SaveChanges();
        }
    }
}
