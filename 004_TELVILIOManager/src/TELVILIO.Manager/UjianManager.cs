/*
 * Runs the exam flow: scoring through stored procedures, closing an overdue attempt, saving essay
 * grades, and building question lists. Question lists hide the answer key and are refilled with
 * the member's saved answers. Queries use the shared `context` field, and scoring is delegated to
 * `RawManager` calls. `GetDataSoal` changes the question objects inside the given `UjianDTO` in
 * place, so both `PutJawabanToSoal` overloads call it only for that effect.
 */
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{

    public partial class UjianManager
    {
        /// <summary>
        /// Calls the procedure and returns 0 whatever it does; there is no await, so the body runs
        /// synchronously.
        /// </summary>
        public async Task<int> GenerateNilaiUjianV2(long jadwalUjianID, int? jadwalUjianAbsensiId, CurrentUser currentUser)
        {
            var rawManager = new RawManager();
            rawManager.SpGenerateNilaiV2(jadwalUjianID, jadwalUjianAbsensiId);
            return 0;
        }
        public async Task<int> GenerateNilaiUjian(int jadwalUjianAbsensiID, CurrentUser currentUser)
        {
            var nowDate = Common.Extension.DateTimeExtension.GetUTC();
            var absen = context.JadwalUjianAbsensis.Where(x => x.JadwalUjianAbsensiID == jadwalUjianAbsensiID).FirstOrDefault();

            var jadwalUjian = context.JadwalUjians.Find(absen.JadwalUjianID);

            // Closes the attempt only when the schedule has already ended and no end time is
            // recorded. Recording the end time first means a repeated call leaves the stored
            // duration alone.
            if (jadwalUjian.TanggalSelesai < nowDate)
            {
                if (!absen.EndUjian.HasValue)
                {
                    absen.UpdatedBy = currentUser.UserID;
                    absen.UpdatedDate = nowDate;
                    absen.EndUjian = nowDate;
                    // Whole minutes, truncated by the int cast: a start of 09:00 and a now of
                    // 10:30:45 give 90.75, stored as 90.
                    absen.LamaPengerjaan = (int)(nowDate - absen.StartUjian).TotalMinutes;
                    context.SaveChanges();
                }  
            }

            var rawManager = new RawManager();
            // A null creator or member id is passed as 0.
            rawManager.SpGenerateNilai(absen.JadwalUjianID, jadwalUjianAbsensiID, absen.CreatedBy.GetValueOrDefault(), absen.MemberID.GetValueOrDefault());
            return 0;
        }
        public async Task<JadwalUjianAbsensiDTO> StartUjian(JadwalUjianAbsensiDTO absensinDTO, CurrentUser currentUser)
        {

            // Starting only reads the attendance record for this user; no state is changed here.
            var absen = GetAbsenById(absensinDTO.JadwalUjianAbsensiID, currentUser.UserID);

            return absen;
        }

        public int PutPenilaianEsai(long id, KantongDTO value, CurrentUser currentUser)
        {
            // Matching on `MemberID` limits updates to the current member's records. No match
            // returns 0; otherwise the result of `Save()` is returned.
            var kantongs = context.Kantongs.FirstOrDefault(x => x.KantongID == id && x.MemberID == currentUser.MemberID);
            if (kantongs != null)
            {
                kantongs.Nilai = value.Nilai;
                kantongs.UpdatedBy = currentUser.UserID;
                kantongs.UpdatedDate = System.DateTime.UtcNow;
                return Save();
            }
            return 0;
        }

        public List<SoalUjianDTO> GetDataSoal(UjianDTO ujian)
        {
            // The lambda changes the original question objects rather than copies. It clears the
            // answer key and any answers, and tags each question with its package id. Lessons are
            // flattened in order.
            return ujian.UjianPelajaran.SelectMany(up => up.DataSoal.Select(soal =>
                           {
                               soal.JawabanBenar = null;
                               soal.Jawaban = null;
                               soal.JawabanEsai = null;
                               soal.PaketPelajaranID = up.PaketPelajaranID;
                               return soal;
                           })).ToList();
        }

        /// <summary>
        /// Flattens the same way but keeps answer fields, so the answer key stays on the objects.
        /// </summary>
        public List<SoalUjianDTO> GetDataSoalBenar(UjianDTO ujian)
        {
            var list = new List<SoalUjianDTO>();
            foreach (var up in ujian.UjianPelajaran)
            {
                foreach (var soal in up.DataSoal)
                {
                    soal.PaketPelajaranID = up.PaketPelajaranID;
                    list.Add(soal);
                }
            }
            return list;
        }
        public async Task<UjianDTO> PutJawabanToSoal(UjianDTO ujian, CurrentUser currentUser, string telvilioKantongCon, int? absensiId = null)
        {
            var rawManager = new RawManager(telvilioKantongCon);
            var kantongs = rawManager.GetAllJawabanSoalV2(ujian.JadwalUjianID, currentUser.MemberID, absensiId, currentUser.UserID);
            // The returned list is discarded; the call is kept only for its in-place changes.
            GetDataSoal(ujian);


            foreach (var up in ujian.UjianPelajaran)
            {
                foreach (var soal in up.DataSoal)
                {
                    soal.JawabanBenar = null;
                    soal.Jawaban = null;
                    soal.JawabanEsai = null;
                    String TempJawabanEsai = null;
                    var soalId = soal.SoalID;
                    // Only the first saved answer per question is used. Questions without one keep
                    // null answers.
                    var jawaban = kantongs.Where(q => q.SoalID == soalId).FirstOrDefault();
                    if (jawaban != null)
                    {
                        soal.Jawaban = jawaban.Jawaban;
                        TempJawabanEsai = jawaban.JawabanEsai;
                        // The raw essay text goes through `GetAllSoalJawabanMedias` before it is
                        // shown.
                        soal.JawabanEsai = ExtensionManager.GetAllSoalJawabanMedias(TempJawabanEsai);
                    }
                }
            };
            return ujian;
        }

        /// <summary>
        /// Fills answers from already loaded JSON entries; the essay text is copied as is, with no
        /// media conversion.
        /// </summary>
        public async Task<UjianDTO> PutJawabanToSoal(UjianDTO ujian, List<KantongJsonDto> kantongJson)
        {
            GetDataSoal(ujian);


            foreach (var up in ujian.UjianPelajaran)
            {
                foreach (var soal in up.DataSoal)
                {
                    soal.JawabanBenar = null;
                    soal.Jawaban = null;
                    soal.JawabanEsai = null;
                    var jawaban = kantongJson.Where(q => q.SoalID == soal.SoalID).FirstOrDefault();
                    if (jawaban != null)
                    {
                        soal.Jawaban = jawaban.Jawaban;
                        soal.JawabanEsai = jawaban.JawabanEsai;
                    }
                }
            };
            return ujian;
        }
        public List<JadwalUjianAbsensiDTO> GetAbsensies(List<int> jadwalUjianIDs, int userId)
        {
            // Returns only this user's attempts for the given schedules; an empty id list yields
            // an empty result.
            return context.JadwalUjianAbsensis.Where(x => jadwalUjianIDs.Contains(x.JadwalUjianID) && x.CreatedBy == userId).Select(item => new JadwalUjianAbsensiDTO()
            {
                JadwalUjianAbsensiID = item.JadwalUjianAbsensiID,
                StatusID = item.StatusID,
                JadwalUjianID = item.JadwalUjianID,
                CreatedBy = item.CreatedBy,
            }).AsNoTracking().ToList();
        }
    }
}
