/*
 * Manages one exam attempt row (JadwalUjianAbsensi) and grades the answer rows (Kantong) filed
 * under it, through the shared database context of UjianManager. PostMulai opens or restarts an
 * attempt and PostSelesai closes it. PindahPelajaran and ValidatePindahPelajaran move the attempt
 * between lessons of its package, and GetAbsenById reads the attempt back with remaining and
 * skipped minutes derived from the schedule's timing mode. Answers are scored by ValidateJawaban
 * for a single answer or BulkValidate for a batch, under the same correctness and score-type
 * rules. They are then stored through RawManager, converted by ConvertToKantong, or added directly
 * by PostToKantongAlwaysInsert.
 */
using TELVILIO.Common;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public partial class UjianManager
    {
        /// <summary>
        /// Returns null when no attempt has this id; otherwise it fills timing fields from the
        /// parent schedule. All remaining-time values are measured against DateTime.UtcNow, so
        /// stored times are expected in UTC.
        /// </summary>
        public JadwalUjianAbsensiDTO GetAbsenById(long id, int? userID)
        {
            // The projection runs in the database and copies only stored columns; the computed
            // fields are set below, after the row is materialized.
            var query = context.JadwalUjianAbsensis
                .Where(c => c.JadwalUjianAbsensiID == id)
                .Select(c => new JadwalUjianAbsensiDTO
                {
                    JadwalUjianAbsensiID = c.JadwalUjianAbsensiID,
                    JadwalUjianID = c.JadwalUjianID,
                    StartUjian = c.StartUjian,
                    EndUjian = c.EndUjian,
                    PelajaranKe = c.PelajaranKe,
                    PelajaranKeStart = c.PelajaranKeStart,
                    StatusID = c.StatusID,
                    CreatedBy = c.CreatedBy,
                    IsFraud = c.IsFraud
                });

            var jadwalUjianAbsensiDTO = query.FirstOrDefault();

            if (jadwalUjianAbsensiDTO != null)
            {
                var jadwalUjian = context.JadwalUjians.Find(jadwalUjianAbsensiDTO.JadwalUjianID);
                jadwalUjianAbsensiDTO.JenisWaktu = jadwalUjian.JenisWaktu;
                jadwalUjianAbsensiDTO.LayoutUjian = jadwalUjian.LayoutUjian;

                // Full-day schedules count time from this attempt's own StartUjian; other
                // schedules count from the shared schedule date Tanggal.
                var tglMulai = jadwalUjian.IsFullDay == true ? jadwalUjianAbsensiDTO.StartUjian : jadwalUjian.Tanggal;
                var jenisWaktu = (JenisWaktuEnum)jadwalUjian.JenisWaktu;
                switch (jenisWaktu)
                {
                    case JenisWaktuEnum.SatuDurasi:
                        jadwalUjianAbsensiDTO.Durasi = jadwalUjian.Durasi;
                        // SisaMenit is start plus duration minus now, and it goes negative once
                        // time is up. Example: start 08:00, Durasi 90, now 08:30 gives 60.
                        jadwalUjianAbsensiDTO.SisaMenit = (tglMulai.AddMinutes(jadwalUjianAbsensiDTO.Durasi ?? 0) - DateTime.UtcNow).TotalMinutes;
                        break;
                    case JenisWaktuEnum.PerPelajaran:
                        // Takes the first row of the per-lesson duration view for the package, and
                        // uses 0 minutes when none exists.
                        jadwalUjianAbsensiDTO.Durasi = context.vDurasiPerPelajarans.FirstOrDefault(x => x.PaketID == jadwalUjian.PaketID)?.Durasi ?? 0;
                        jadwalUjianAbsensiDTO.SisaMenit = (tglMulai.AddMinutes(jadwalUjianAbsensiDTO.Durasi ?? 0) - DateTime.UtcNow).TotalMinutes;
                        break;
                    // Dynamic mode sums the durations of the package lessons in Seq order, and
                    // works out how many minutes were owed to lessons before the current one.
                    case JenisWaktuEnum.PerMapelDinamis:
                        var pp = context.PaketPelajarans.Where(x => x.PaketID == jadwalUjian.PaketID).OrderBy(x => x.Seq).ToList();

                        if (pp.Any())
                        {
                            jadwalUjianAbsensiDTO.Durasi = pp.Sum(x => x.Durasi);
                            var i = 1;
                            double lewati = 0;
                            // i is the 1-based lesson position; lessons at or after PelajaranKe
                            // add to lewati. If PelajaranKe is null the comparison is false, so
                            // nothing is added.
                            foreach (var item in pp)
                            {
                                if (i >= jadwalUjianAbsensiDTO.PelajaranKe)
                                {
                                    lewati += item.Durasi ?? 0;
                                }
                                i++;
                            }

                            jadwalUjianAbsensiDTO.PelajaranKeStart = jadwalUjianAbsensiDTO.PelajaranKeStart;
                            // Total minus lessons still ahead leaves the minutes of earlier
                            // lessons. Example: durations 30, 40, 50 with PelajaranKe 2 gives
                            // total 120, lewati 90, LewatiDurasi 30.
                            jadwalUjianAbsensiDTO.LewatiDurasi = jadwalUjianAbsensiDTO.Durasi - lewati;
                            jadwalUjianAbsensiDTO.SisaMenit = (tglMulai.AddMinutes(jadwalUjianAbsensiDTO.Durasi ?? 0) - DateTime.UtcNow).TotalMinutes;

                            if (jadwalUjianAbsensiDTO.PelajaranKeStart != null)
                            {
                                // Subtracts minutes from the overall start to when the current
                                // lesson began, clamped at zero below. Continuing the example, a
                                // lesson start 20 minutes after tglMulai leaves 10; 40 minutes
                                // would give -10, which becomes 0.
                                double satuPelajaran = (jadwalUjianAbsensiDTO.PelajaranKeStart - tglMulai).Value.TotalMinutes;
                                jadwalUjianAbsensiDTO.LewatiDurasi -= satuPelajaran;
                                if (jadwalUjianAbsensiDTO.LewatiDurasi < 0)
                                {
                                    jadwalUjianAbsensiDTO.LewatiDurasi = 0;
                                }
                            }
                        }
                        break;
                }
                // A missing AnswerStorageType setting falls back to 1. A present value must parse
                // as an integer, or Convert.ToInt32 throws.
                var q = context.AppSettings.FirstOrDefault(x => x.Kode == "AnswerStorageType");
                jadwalUjianAbsensiDTO.AnswerStorageType = q != null ? Convert.ToInt32(q.Value) : 1;
            }

            return jadwalUjianAbsensiDTO;
        }

        /// <summary>
        /// Grades one answer against its question, then writes it through RawManager with the given
        /// timeout and connection string rather than through the context. A null soalDto grades as
        /// Nilai 0 with a null Skor.
        /// </summary>
        public async Task PostToKantong(KantongDTO value, int? timeOutInsertKantong, string telvilioKantongConn, SoalDTO soalDto = null)
        {
            var valid = ValidateJawaban(value, soalDto);
            // A null essay answer is stored as an empty string; grading has already run on the
            // original value.
            if (string.IsNullOrEmpty(value.JawabanEsai))
            {
                value.JawabanEsai = string.Empty;
            }

            value.Nilai = valid.Nilai ?? 0;
            value.Skor = valid.Skor;
            var rawManager = new RawManager();
            rawManager.InsertKantong(value, timeOutInsertKantong, telvilioKantongConn);
        }

        /// <summary>
        /// BulkValidate runs first because it writes Nilai and Skor onto the input items, and the
        /// projection below copies those values. Running it afterwards would leave the results
        /// ungraded.
        /// </summary>
        public List<KantongDTO> ConvertToKantong(int jadwalUjianId, int absensiId, List<KantongJsonDto> data, List<SoalDTO> soal, CurrentUser currentUser)
        {
            BulkValidate(data, soal);

            var kantongDtos = data.Select(item => new KantongDTO
            {
                JadwalUjianID = jadwalUjianId,
                SoalID = item.SoalID,
                JadwalUJianAbsensiID = absensiId,
                Jawaban = item.Jawaban,
                JawabanEsai = item.JawabanEsai,
                Skor = item.Skor,
                Nilai = item.Nilai ?? 0,
                Durasi = item.Durasi ?? 0,

                MemberID = currentUser.MemberID,
                CreatedBy = currentUser.UserID ?? 0,
                CreatedDate = DateTime.UtcNow,
            }).ToList();

            return kantongDtos;
        }

        /// <summary>
        /// Grades every item in place. Each item's question is found by linear search over soals,
        /// and an item with no matching question ends with Nilai 0 and Skor null.
        /// </summary>
        public void BulkValidate(List<KantongJsonDto> kantongs, List<SoalDTO> soals)
        {
            foreach (var value in kantongs)
            {
                var flag = false;
                var flagKosong = false;
                double? skor = null;
                var cekSoal = soals.FirstOrDefault(q => q.SoalID == value.SoalID);

                if (cekSoal != null)
                {
                    // Sets flag when the answer matches the key, and flagKosong when it counts as
                    // blank. Question types not listed here, EsaiUmum among them, leave both
                    // false.
                    switch ((JenisSoalEnum)cekSoal.Jenis)
                    {
                        case JenisSoalEnum.PilihanGanda:
                            if (cekSoal.Jawaban == value.Jawaban)
                            {
                                flag = true;
                            }

                            // For multiple choice, option 0 means no option was picked.
                            flagKosong = value.Jawaban == 0;
                            break;
                        case JenisSoalEnum.EsaiKhususAngka:
                            // Numeric essays compare as doubles, so "5" and "5.0" both match a key
                            // of 5. Text that does not parse counts as wrong.
                            if (double.TryParse(value.JawabanEsai, out var jawabanAngka) && Convert.ToDouble(cekSoal.JawabanEsai) == jawabanAngka)
                            {
                                flag = true;
                            }

                            flagKosong = string.IsNullOrEmpty(value.JawabanEsai);
                            break;
                        case JenisSoalEnum.PGComplex:
                        case JenisSoalEnum.JawabanGanda:
                            // Complex and multi-answer keys must match the stored string exactly,
                            // including order and case.
                            if (cekSoal.JawabanEsai == value.JawabanEsai)
                            {
                                flag = true;
                            }

                            flagKosong = string.IsNullOrEmpty(value.JawabanEsai);
                            break;
                    }

                    // Skor depends on the question's score type; Nilai below is always the plain 1
                    // or 0 for correctness, whatever the type. An unlisted type leaves Skor null.
                    switch ((TipeSkorEnum)cekSoal.TipeSkor)
                    {
                        case TipeSkorEnum.Normal:
                            skor = flag ? 1 : 0;
                            break;
                        case TipeSkorEnum.SkorBenarSalah:
                            skor = cekSoal.SkorSalah;
                            if (flag)
                            {
                                skor = cekSoal.SkorBenar;
                            }

                            break;
                        // A correct answer wins over blank, and blank is scored only when wrong.
                        // Example: key 2, Jawaban 0 gives flag false and flagKosong true, so
                        // SkorKosong.
                        case TipeSkorEnum.SkorBenarSalahKosong:
                            skor = cekSoal.SkorSalah;
                            if (flag)
                            {
                                skor = cekSoal.SkorBenar;
                            }
                            else if (flagKosong)
                            {
                                skor = cekSoal.SkorKosong;
                            }

                            break;
                        // The score comes from the picked option number, not from correctness;
                        // options outside 1 to 9 leave Skor null.
                        case TipeSkorEnum.SkorPilihan:
                            if (value.Jawaban == 1)
                            {
                                skor = cekSoal.SkorPilihan1;
                            }
                            else if (value.Jawaban == 2)
                            {
                                skor = cekSoal.SkorPilihan2;
                            }
                            else if (value.Jawaban == 3)
                            {
                                skor = cekSoal.SkorPilihan3;
                            }
                            else if (value.Jawaban == 4)
                            {
                                skor = cekSoal.SkorPilihan4;
                            }
                            else if (value.Jawaban == 5)
                            {
                                skor = cekSoal.SkorPilihan5;
                            }
                            else if (value.Jawaban == 6)
                            {
                                skor = cekSoal.SkorPilihan6;
                            }
                            else if (value.Jawaban == 7)
                            {
                                skor = cekSoal.SkorPilihan7;
                            }
                            else if (value.Jawaban == 8)
                            {
                                skor = cekSoal.SkorPilihan8;
                            }
                            else if (value.Jawaban == 9)
                            {
                                skor = cekSoal.SkorPilihan9;
                            }

                            break;
                    }
                }

                value.Nilai = flag ? 1 : 0;
                value.Skor = skor;
            }
        }

        /// <summary>
        /// Applies the same rules as BulkValidate to one KantongDTO, except that EsaiUmum is also
        /// graded by exact string match. The result is a detached Kantong used only to carry Nilai
        /// and Skor back to the caller.
        /// </summary>
        private Database.Kantong ValidateJawaban(KantongDTO value, SoalDTO soal)
        {
            var flag = false;
            var flagKosong = false;
            double? skor = null;
            if (soal != null)
            {
                switch ((JenisSoalEnum)soal.Jenis)
                {
                    case JenisSoalEnum.PilihanGanda:
                        if (soal.Jawaban == value.Jawaban)
                        {
                            flag = true;
                        }

                        flagKosong = value.Jawaban == 0;
                        break;
                    case JenisSoalEnum.EsaiKhususAngka:
                        if (double.TryParse(value.JawabanEsai, out var jawabanAngka) && Convert.ToDouble(soal.JawabanEsai) == jawabanAngka)
                        {
                            flag = true;
                        }

                        flagKosong = string.IsNullOrEmpty(value.JawabanEsai);
                        break;
                    case JenisSoalEnum.EsaiUmum:
                    case JenisSoalEnum.PGComplex:
                    case JenisSoalEnum.JawabanGanda:
                        if (soal.JawabanEsai == value.JawabanEsai)
                        {
                            flag = true;
                        }

                        flagKosong = string.IsNullOrEmpty(value.JawabanEsai);
                        break;
                }

                switch ((TipeSkorEnum)soal.TipeSkor)
                {
                    case TipeSkorEnum.Normal:
                        skor = flag ? 1 : 0;
                        break;
                    case TipeSkorEnum.SkorBenarSalah:
                        skor = soal.SkorSalah;
                        if (flag)
                        {
                            skor = soal.SkorBenar;
                        }

                        break;
                    case TipeSkorEnum.SkorBenarSalahKosong:
                        skor = soal.SkorSalah;
                        if (flag)
                        {
                            skor = soal.SkorBenar;
                        }
                        else if (flagKosong)
                        {
                            skor = soal.SkorKosong;
                        }

                        break;
                    case TipeSkorEnum.SkorPilihan:
                        if (value.Jawaban == 1)
                        {
                            skor = soal.SkorPilihan1;
                        }
                        else if (value.Jawaban == 2)
                        {
                            skor = soal.SkorPilihan2;
                        }
                        else if (value.Jawaban == 3)
                        {
                            skor = soal.SkorPilihan3;
                        }
                        else if (value.Jawaban == 4)
                        {
                            skor = soal.SkorPilihan4;
                        }
                        else if (value.Jawaban == 5)
                        {
                            skor = soal.SkorPilihan5;
                        }
                        else if (value.Jawaban == 6)
                        {
                            skor = soal.SkorPilihan6;
                        }
                        else if (value.Jawaban == 7)
                        {
                            skor = soal.SkorPilihan7;
                        }
                        else if (value.Jawaban == 8)
                        {
                            skor = soal.SkorPilihan8;
                        }
                        else if (value.Jawaban == 9)
                        {
                            skor = soal.SkorPilihan9;
                        }

                        break;
                }
            }

            var kantong = new Database.Kantong
            {
                Nilai = flag ? 1 : 0,
                Skor = skor
            };

            return kantong;
        }

        /// <summary>
        /// Adds a new answer row on every call, without checking for an earlier answer to the same
        /// question, and returns the result of Save.
        /// </summary>
        public int PostToKantongAlwaysInsert(KantongDTO value)
        {
            DateTime utc = DateTimeExtension.GetUTC();
            Database.Kantong item = new Database.Kantong
            {
                JadwalUjianID = value.JadwalUjianID,
                Jawaban = value.Jawaban,
                MemberID = value.MemberID,
                SoalID = value.SoalID,
                Nilai = value.Nilai,
                CreatedDate = utc,
                UpdatedDate = utc,
                CreatedBy = value.CreatedBy ?? 0,
                UpdatedBy = value.UpdatedBy
            };
            context.Kantongs.Add(item);
            return Save();
        }

        /// <summary>
        /// Looks up the user's latest attempt for this schedule, taking the highest Sequence, and
        /// either reuses it, resets it, or appends a retry. Calling it again while an attempt is
        /// open returns the same id without changes.
        /// </summary>
        public int PostMulai(JadwalUjianAbsensiDTO value)
        {
            DateTime utc = DateTimeExtension.GetUTC();
            var check = context.JadwalUjianAbsensis.Where(x => x.JadwalUjianID == value.JadwalUjianID && x.CreatedBy == value.CreatedBy)
                                                   .OrderByDescending(q => q.Sequence)
                                                   .FirstOrDefault();
            if (check != null)
            {
                // A status-4 attempt is restarted in place: new start time, lesson 1, status 1,
                // and the same id.
                if (check.StatusID == 4)
                {
                    check.StartUjian = utc;
                    check.EndUjian = value.EndUjian;
                    check.LamaPengerjaan = value.LamaPengerjaan;
                    check.StatusID = 1;
                    check.PelajaranKe = 1;
                    check.PelajaranKeStart = utc;
                    Save();
                    return check.JadwalUjianAbsensiID;
                }
                else if (check.StatusID == 5)
                {
                    // A status-5 attempt gets a new row with Retry and Sequence one above the
                    // previous row, where null counts as 1, so a null Sequence gives 2. A Siswa
                    // row must exist for the user, or reading SiswaID off the null result throws.
                    JadwalUjianAbsensi jadwalUjianAbsensi = new JadwalUjianAbsensi
                    {
                        SiswaID = context.Siswas.FirstOrDefault(x => x.UserID == value.CreatedBy).SiswaID,
                        MemberID = value.MemberID,
                        JadwalUjianID = value.JadwalUjianID,
                        StartUjian = utc,
                        EndUjian = value.EndUjian,
                        LamaPengerjaan = value.LamaPengerjaan,
                        StatusID = 1,
                        PelajaranKe = 1,
                        Retry = (check.Retry ?? 1) + 1,
                        PelajaranKeStart = utc,
                        CreatedBy = value.CreatedBy,
                        CreatedDate = utc,
                        Sequence = (check.Sequence ?? 1) + 1,
                        PilihanPelajaran1 = value.PilihanPelajaran1,
                        PilihanPelajaran2 = value.PilihanPelajaran2
                    };
                    context.JadwalUjianAbsensis.Add(jadwalUjianAbsensi);
                    Save();

                    // The new id is read only after Save has inserted the row.
                    return jadwalUjianAbsensi.JadwalUjianAbsensiID;
                }

                // Any other status leaves the latest attempt untouched.
                return check.JadwalUjianAbsensiID;
            }

            // First attempt for this user and schedule: Sequence 1, Retry 1, lesson 1, status 1.
            JadwalUjianAbsensi item = new JadwalUjianAbsensi
            {
                SiswaID = context.Siswas.FirstOrDefault(x => x.UserID == value.CreatedBy).SiswaID,
                MemberID = value.MemberID,
                JadwalUjianID = value.JadwalUjianID,
                StartUjian = utc,
                EndUjian = value.EndUjian,
                LamaPengerjaan = value.LamaPengerjaan,
                StatusID = 1,
                PelajaranKe = 1,
                Retry = 1,
                PelajaranKeStart = utc,
                CreatedBy = value.CreatedBy,
                CreatedDate = utc,
                Sequence = 1,
                PilihanPelajaran1 = value.PilihanPelajaran1,
                PilihanPelajaran2 = value.PilihanPelajaran2
            };
            context.JadwalUjianAbsensis.Add(item);
            Save();
            return item.JadwalUjianAbsensiID;
        }

        /// <summary>
        /// Closes an attempt with status 3 and records the whole minutes worked. If the id is not
        /// found, it inserts an already-finished row with zero duration.
        /// </summary>
        public int PostSelesai(JadwalUjianAbsensiDTO value)
        {
            DateTime utc = DateTimeExtension.GetUTC();
            var item = context.JadwalUjianAbsensis.Find(value.JadwalUjianAbsensiID);
            if (item != null)
            {
                var diff = utc - item.StartUjian;
                // The cast truncates toward zero. Example: start 08:00 and end 09:29:50 gives 89.
                item.LamaPengerjaan = (int)diff.TotalMinutes;
                item.EndUjian = utc;
                item.StatusID = 3;
                item.UpdatedBy = value.UpdatedBy;
                item.UpdatedDate = utc;
                item.Tipe = value.Tipe;
                return Save();
            }

            JadwalUjianAbsensi jadwalUjianAbsensi = new JadwalUjianAbsensi
            {
                SiswaID = context.Siswas.FirstOrDefault(x => x.UserID == value.CreatedBy).SiswaID,
                MemberID = value.MemberID,
                JadwalUjianID = value.JadwalUjianID,
                StartUjian = utc,
                EndUjian = utc,
                LamaPengerjaan = 0,
                StatusID = 3,
                CreatedBy = value.CreatedBy,
                CreatedDate = utc,
                Tipe = value.Tipe
            };
            context.JadwalUjianAbsensis.Add(jadwalUjianAbsensi);
            return Save();
        }

        /// <summary>
        /// Moves the attempt's window to start at the given StartUjian and end Durasi minutes
        /// later, with null counting as 0, and sets status 2. Save still runs when the id is
        /// missing.
        /// </summary>
        public int UpdateJamAbsen(long id, JadwalUjianAbsensiDTO value)
        {
            var item = context.JadwalUjianAbsensis.Find(id);
            if (item != null)
            {
                DateTime utc = DateTimeExtension.GetUTC();
                item.StartUjian = value.StartUjian;
                item.EndUjian = value.StartUjian.AddMinutes(value.Durasi ?? 0);
                item.StatusID = 2;
                item.UpdatedBy = value.UpdatedBy;
                item.UpdatedDate = utc;
            }

            return Save();
        }

        /// <summary>
        /// With no target lesson it advances by one; otherwise it jumps to the given lesson. A null
        /// PelajaranKe stays null after +1. No range check is made here; ValidatePindahPelajaran
        /// compares a target with the package lesson count.
        /// </summary>
        public async Task<JadwalUjianAbsensiDTO> PindahPelajaran(long id, int? pelajaranKe, CurrentUser currentUser)
        {
            DateTime utc = DateTimeExtension.GetUTC();
            var item = context.JadwalUjianAbsensis.Find(id);
            if (item != null)
            {
                if (!pelajaranKe.HasValue)
                {
                    item.PelajaranKe = item.PelajaranKe + 1;
                }
                else
                {
                    item.PelajaranKe = pelajaranKe;
                }

                // Resetting PelajaranKeStart to now is what GetAbsenById subtracts from
                // LewatiDurasi in dynamic-timing mode.
                item.PelajaranKeStart = utc;
                item.UpdatedDate = utc;
                item.UpdatedBy = currentUser.UserID;
            }

            await SaveAsync();

            // Re-reads after the async save so the returned DTO carries the recomputed timing; it
            // is null when the attempt does not exist.
            var data = GetAbsenById(id, currentUser.UserID);
            return data != null ? data : null;
        }

        /// <summary>
        /// True only when the attempt exists and the target lesson (explicit, or current plus one)
        /// is at most the number of lessons in the schedule's package. Example: 3 lessons, current
        /// 3, no target gives 4, so false.
        /// </summary>
        public bool ValidatePindahPelajaran(long absenId, int? pelajaranKe)
        {
            var existing = context.JadwalUjianAbsensis.Find(absenId);
            if (existing != null)
            {
                if (!pelajaranKe.HasValue)
                {
                    pelajaranKe = existing.PelajaranKe + 1;
                }

                // The join counts PaketPelajaran rows sharing the schedule's PaketID. The query is
                // deferred and runs once, at Count.
                var JadwalUjianPaketPelajarans = context.JadwalUjians.Join(context.PaketPelajarans,
                                                             ju => ju.PaketID,
                                                             pp => pp.PaketID,
                                                             (ju, pp) => new { ju, pp })
                                           .Where(h => h.ju.JadwalUjianID == existing.JadwalUjianID).Select(s => s.pp.PaketPelajaranID);

                var total = JadwalUjianPaketPelajarans.Count();

                // Only the upper bound is tested: zero or negative targets pass, and a null target
                // makes the comparison false, so it returns true.
                if (total < pelajaranKe)
                {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
