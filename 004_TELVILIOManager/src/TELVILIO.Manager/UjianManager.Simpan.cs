/*
 * Recalculates stored results for one attendance row and rebuilds an exam DTO with the caller's
 * saved answers. SimpanNilai finds the caller's JadwalUjianAbsensis row and deletes its
 * JadwalUjianNilais rows. If the schedule has ended, it also closes that row, then hands the rest
 * of the work to RawManager.SpGenerateNilai. SimpanJawabanTempSiswaAsync clears every answer field
 * on the DTO, refills them from GetJawabanByUserID, and trims UjianPelajaran by the row's two
 * choice columns.
 */
using AutoMapper;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TELVILIO.Manager
{
    public partial class UjianManager
    {
        /// <summary>
        /// Returns 0 when every step finishes and 200 when any exception is thrown. Nothing is
        /// awaited, so the whole body runs synchronously.
        /// </summary>
        public async Task<int> SimpanNilai(long jadwalUjianID, CurrentUser currentUser, int? jadwalUjianAbsensiId)
        {
            try
            {
                var dt = DateTimeExtension.GetUTC();
                // When jadwalUjianAbsensiId is null, the ID condition is dropped and the first row
                // owned by this member and user is taken.
                var jawabanAbsensi = this.context.JadwalUjianAbsensis.Where(x => x.JadwalUjianID == jadwalUjianID && x.MemberID == currentUser.MemberID && x.CreatedBy == currentUser.UserID && (jadwalUjianAbsensiId == null || x.JadwalUjianAbsensiID == jadwalUjianAbsensiId)).FirstOrDefault();
                var jawabanEssay = this.context.JadwalUjianNilais.Where(x => x.JadwalUjianAbsensiID == jawabanAbsensi.JadwalUjianAbsensiID).ToList();
                if (jawabanEssay.Count > 0)
                {
                    // Old rows are removed and saved first, so the regeneration below starts with
                    // none for this attendance.
                    this.context.JadwalUjianNilais.RemoveRange(jawabanEssay);
                    this.context.SaveChanges();
                }

                var jadwalUjian = this.context.JadwalUjians.Find(jadwalUjianID);
                // Stamping happens only after the schedule's end time has passed in UTC. An
                // EndUjian that is already set is left unchanged.
                if (jadwalUjian.TanggalSelesai < dt)
                {
                    if (!jawabanAbsensi.EndUjian.HasValue)
                    {
                        jawabanAbsensi.UpdatedBy = currentUser.UserID;
                        jawabanAbsensi.UpdatedDate = dt;
                        jawabanAbsensi.EndUjian = dt;
                        // Counts whole minutes, truncated: a start of 09:00:00 and now of 10:29:50
                        // gives 89.
                        jawabanAbsensi.LamaPengerjaan = (int)(dt - jawabanAbsensi.StartUjian).TotalMinutes;
                        this.context.SaveChanges();
                    }
                }

                RawManager rawManager = new RawManager();
                // A missing UserID is passed as 0.
                rawManager.SpGenerateNilai(jadwalUjianID, jawabanAbsensi.JadwalUjianAbsensiID, currentUser.UserID.GetValueOrDefault(), currentUser.MemberID);
                return 0;
            }
            catch (Exception)
            {
                return 200;
            }
        }

        public async Task<UjianDTO> SimpanJawabanTempSiswaAsync(UjianDTO ujian, CurrentUser currentUser, int? absensiId, string telvilioKantongCon)
        {
            // dataSoal is taken from the DTO before the answer fields are cleared below.
            var dataSoal = this.GetDataSoal(ujian);

            // The null-conditional chain makes a null DTO or a null list loop over nothing.
            // Clearing first means only stored answers end up shown.
            foreach (var item in ujian?.UjianPelajaran?.SelectMany(up => up?.DataSoal ?? Enumerable.Empty<SoalUjianDTO>()) ?? Enumerable.Empty<SoalUjianDTO>())
            {
                item.JawabanBenar = null;
                item.Jawaban = null;
                item.JawabanEsai = null;
            }

            var listJawaban = await this.GetJawabanByUserID(currentUser.UserID, ujian.JadwalUjianID, ujian.PaketID, absensiId, dataSoal, telvilioKantongCon);

            if (listJawaban.Any())
            {
                foreach (var jawaban in listJawaban)
                {
                    var pelajar = ujian.UjianPelajaran.FirstOrDefault(x => x.PaketPelajaranID == jawaban.PaketPelajaranID);
                    if (pelajar.DataSoal.Any())
                    {
                        foreach (var item in jawaban.DataSoal)
                        {
                            var soalDTO = (pelajar.DataSoal as IEnumerable<SoalUjianDTO>).FirstOrDefault(x => x.SoalID == item.SoalID);
                            if (soalDTO != null)
                            {
                                // int.Parse throws on null or non-numeric text, and nothing in
                                // this method catches it.
                                soalDTO.Jawaban = int.Parse(item.Jawaban);

                                soalDTO.JawabanEsai = item.JawabanEsai;
                                // Falls back to CreatedDate when the answer was never updated.
                                soalDTO.LastModifiedDate = !item.UpdatedDate.HasValue ? item.CreatedDate : item.UpdatedDate;
                            }
                        }
                    }
                }
            }

            if (absensiId.HasValue)
            {
                var udah = this.context.JadwalUjianAbsensis.Where(x => x.JadwalUjianAbsensiID == absensiId).Select(x => new
                {
                    PilihanPelajaran1 = x.PilihanPelajaran1
                    , PilihanPelajaran2 = x.PilihanPelajaran2
                }).FirstOrDefault();

                if (udah != null)
                {
                    if (udah.PilihanPelajaran1 != null || udah.PilihanPelajaran2 != null)
                    {
                        var ids = new List<int?>() { udah.PilihanPelajaran2, udah.PilihanPelajaran1 };
                        // Only Jenis 2 entries are filtered. With PilihanPelajaran1 = 5 and
                        // PilihanPelajaran2 = null, a Jenis 2 entry with ID 7 is removed and 5
                        // stays.
                        ujian.UjianPelajaran.RemoveAll(q => q.Jenis == 2 && !ids.Contains(q.PaketPelajaranID));
                    }
                }
            }

            return ujian;
        }
    }
}
