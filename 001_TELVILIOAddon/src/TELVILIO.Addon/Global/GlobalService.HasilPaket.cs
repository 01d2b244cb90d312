/*
 * Moves a member's program-package purchase between status values and builds the tryout result
 * list a student sees for one tryoutKu. Both update methods load the purchase row limited to the
 * caller's MemberID. They run side effects (CheckBundle, DeleteTryoutKu, receipt issuance) only
 * for specific status moves, then save the new status and audit fields on the same connection.
 * GetHasilPaket chooses its data source by the package program's Tipe: Tipe 1 reads stored rows
 * from TempTryoutKuHasilPaket and ranks them in SQL, while any other Tipe builds rows from
 * schedule, attendance and score managers. An optional second pass then attaches per-subject
 * detail rows to each result.
 */
using Dapper;
using TELVILIO.Addon.Global.Dtos;
using TELVILIO.Addon.Global.Manager;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        /// <summary>
        /// Applies a requested status to a purchase owned by the caller's member. Extra work runs
        /// only on the 2-to-3 and 3-to-4 moves; any other requested value is written as is, with no
        /// side effect.
        /// </summary>
        public async Task UpdatePaketProgramBeli(PaketProgramBeliBuktiUpdDTO value, CurrentUser currentUser)
        {
            DateTime utcnow = DateTimeExtension.GetUTC();

            using var cn = GetOpenConnection("GLOBAL");

            // Filtering by MemberID as well as the ID means a purchase belonging to another member
            // is reported as not found rather than updated.
            PaketProgramBeli paketProgramBeli = cn.QueryFirstOrDefault<PaketProgramBeli>("select * from PaketProgramBeli where PaketProgramBeliID=@PaketProgramBeliID and MemberID=@MemberID", new { @PaketProgramBeliID = value.PaketProgramBeliID, MemberID = currentUser.MemberID });

            if (paketProgramBeli == null)
            {
                throw new ApiException("Data tidak ditemukan");
            }

            // Compares the stored status, not the new one, so CheckBundle runs only when the row
            // actually leaves status 2; repeating a request for 3 after it was saved matches
            // neither branch.
            if (paketProgramBeli.StatusID == 2 && value.StatusID == 3)
            {
                // Awaited before the status is saved, so if CheckBundle throws, the purchase keeps
                // its old status.
                await CheckBundle(paketProgramBeli, currentUser);

                // Only an explicit true marks the proof rows. This statement touches every
                // PaketProgramBeliBukti row of the purchase and runs on its own before the status
                // save, so it stays applied even if that save fails.
                if (value.IsMidtrans == true)
                {
                    cn.Execute("UPDATE PaketProgramBeliBukti Set AtasNama=@AtasNama WHERE PaketProgramBeliID=@PaketProgramBeliID", new { AtasNama = "midtrans", PaketProgramBeliID = value.PaketProgramBeliID });
                }
            }
            else if (paketProgramBeli.StatusID == 3 && value.StatusID == 4)
            {
                // Moving from 3 to 4 calls DeleteTryoutKu with the purchase before the status
                // changes; a throw here leaves status 3 in place.
                await DeleteTryoutKu(paketProgramBeli, currentUser);
            }

            // Reached on every path that did not throw, so the requested StatusID is stored even
            // when neither branch above matched.
            paketProgramBeli.StatusID = value.StatusID;
            paketProgramBeli.UpdatedBy = currentUser.UserID;
            paketProgramBeli.UpdatedDate = utcnow;

            // UpdateAsync writes the whole entity loaded above, so every column is saved back with
            // its loaded value plus these three changes.
            await cn.UpdateAsync(paketProgramBeli);
        }


        /// <summary>
        /// Confirms a purchase proof by receipt. Only a purchase in status 2 may be validated, and
        /// success moves it directly to status 3.
        /// </summary>
        public async Task ValidateResiPaketProgramBeli(PaketProgramBeliBuktiUpdDTO value, CurrentUser currentUser)
        {
            DateTime utcnow = DateTimeExtension.GetUTC();

            using var cn = GetOpenConnection("GLOBAL");

            PaketProgramBeli paketProgramBeli = cn.QueryFirstOrDefault<PaketProgramBeli>("select * from PaketProgramBeli where PaketProgramBeliID=@PaketProgramBeliID and MemberID=@MemberID", new { @PaketProgramBeliID = value.PaketProgramBeliID, MemberID = currentUser.MemberID });

            if (paketProgramBeli == null)
            {
                throw new ApiException("Data tidak ditemukan");
            }

            // The error text names status 2 'Sedang Diperiksa'. Any other current status,
            // including 3, is rejected, so a receipt cannot be applied twice through this path.
            if (paketProgramBeli.StatusID != 2)
            {
                throw new ApiException("Validate resi hanya untuk status 'Sedang Diperiksa'");
            }

            // Issued receives the purchase ID, the AtasNama from the request and the package
            // program ID. Per the error below, it returns false when the receipt is not found or
            // already used.
            var issued = await daftarResiManager.Issued(value.PaketProgramBeliID, value.AtasNama, paketProgramBeli.PaketProgramID, currentUser);

            if (issued)
            {
                // The same CheckBundle call as the 2-to-3 move in UpdatePaketProgramBeli. It runs
                // before saving, so a failure leaves the purchase at status 2.
                await CheckBundle(paketProgramBeli, currentUser);

                paketProgramBeli.StatusID = 3;
                paketProgramBeli.UpdatedBy = currentUser.UserID;
                paketProgramBeli.UpdatedDate = utcnow;

                await cn.UpdateAsync(paketProgramBeli);
            }
            else
            {
                // Any false from Issued ends here and leaves the purchase unchanged.
                throw new ApiException("Validate resi gagal karena tidak ditemukan atau sudah terpakai");
            }
        }

        /// <summary>
        /// Returns the result rows for one tryoutKu of the calling student. The value argument
        /// supplies TryoutKuID, an optional JadwalUjianID filter (applied only when above zero) and
        /// IncDetailHasil.
        /// </summary>
        public async Task<List<TryoutKuHasilPaketDTO>> GetHasilPaket(TryoutKuHasilPaketDTO value, CurrentUser currentUser)
        {
            DateTime utcNow = DateTimeExtension.GetUTC();
            List<TryoutKuHasilPaketDTO> records = new List<TryoutKuHasilPaketDTO>();
            int tryoutKuID = value.TryoutKuID;

            // Dapper opens this unopened connection for each call and closes it again afterwards.
            using (SqlConnection cn = new SqlConnection(GlobalConnectionString))
            {
                // Limited to the caller's MemberID and SiswaID, so another student's tryoutKu
                // yields null, and the method returns an empty list.
                var tryoutku = cn.QueryFirstOrDefault<TryoutKuDTO>("select * from tryoutKu where tryoutKuID=@id and MemberID=@MemberID and SiswaID=@SiswaID", new { id = tryoutKuID, MemberID = currentUser.MemberID, SiswaID = currentUser.SiswaID });
                if (tryoutku != null)
                {
                    var paketProgram = await cn.GetAsync<PaketProgram>(tryoutku.PaketProgramID);

                    // Tipe 1 reads stored result rows; every other Tipe value rebuilds rows from
                    // schedules and attendance.
                    if (paketProgram.Tipe == 1)
                    {
                        string queryTemp = "select * from TempTryoutKuHasilPaket where tryoutKuID=@id";
                        // Appends the filter only for a positive JadwalUjianID. The parameter is
                        // passed either way and is simply unused when the filter is absent.
                        if (value.JadwalUjianID > 0)
                        {
                            queryTemp += " and JadwalUjianID=@JadwalUjianID";
                        }

                        records = cn.Query<TryoutKuHasilPaketDTO>(queryTemp, new { id = tryoutKuID, JadwalUjianID = value.JadwalUjianID }).ToList();
                        if (records != null && records.Count > 0)
                        {
                            foreach (var item in records)
                            {
                                // Stored rows count as a single attempt, so Sequence is fixed at
                                // 1, and ranking stays hidden unless the Jenis check below enables
                                // it.
                                item.Sequence = 1;
                                item.Tipe = paketProgram.Tipe;
                                SetJenisWaktu(item.JenisWaktu, out string JenisWaktuName, out string JenisWaktuStyle);
                                item.JenisWaktuName = JenisWaktuName;
                                item.JenisWaktuStyle = JenisWaktuStyle;
                                item.ShowRank = false;
                                // Counts every stored result sharing this PaketID, across all
                                // tryoutKu rows, as the package's participant total.
                                item.PesertaFromPaket = cn.QueryFirst<int>("select count(1) from TempTryoutKuHasilPaket where PaketID=@PaketID ", new { PaketID = item.PaketID });

                                // When the schedule is not found, the JenisUjian fields keep their
                                // defaults, which also decides which detail branch runs later.
                                var jadwaljenis = jadwalUjianManager.GetById(item.JadwalUjianID, currentUser.MemberID);
                                if (jadwaljenis != null)
                                {
                                    item.JenisUjianId = jadwaljenis.Jenis.GetValueOrDefault();
                                    item.JenisUjianName = ((JenisUjianEnum)item.JenisUjianId).ToString();
                                }

                                // Only a tryoutKu with Jenis 2 or 3 gets ranks and passing data.
                                if (tryoutku.Jenis == 3 || tryoutku.Jenis == 2)
                                {
                                    item.ShowRank = true;
                                    // ROW_NUMBER over Nilai descending numbers every result of the
                                    // package, and the outer filter picks this tryoutKu's place.
                                    // For example, Nilai 90, 80 and 70 give ranks 1, 2 and 3, so
                                    // the 80 row gets 2. Ties still receive distinct consecutive
                                    // numbers.
                                    item.RankingFromPaket = cn.QueryFirstOrDefault<TryoutKuHasilPaketDTO>("select RankingFromPaket from ( select ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS RankingFromPaket,TryoutKuID from TempTryoutKuHasilPaket  where PaketID=@PaketID ) A WHERE TryoutKuID=@TryoutKuID", new { PaketID = item.PaketID, TryoutKuID = item.TryoutKuID }).RankingFromPaket;

                                    // Loads the PassingID and PassingDetailID linked to this
                                    // result; with no match, the minat fields stay unset.
                                    var passing = cn.QueryFirstOrDefault<TryoutKuHasilPaketDTO>("select PassingID,PassingDetailID,TryoutKuPassingID from TryoutKuPassing where TryoutKuPassingID=@TryoutKuPassingID", new { TryoutKuPassingID = item.TryoutKuPassingID });
                                    if (passing != null)
                                    {
                                        item.PassingID = passing.PassingID;
                                        item.PassingDetailID = passing.PassingDetailID;
                                        // Counts results of the same package whose passing has the
                                        // same PassingID and PassingDetailID, joining through
                                        // PaketProgramBeliPassing.
                                        item.PesertaFromMinat = cn.QueryFirst<int>("select count(1) from TempTryoutKuHasilPaket a inner join PaketProgramBeliPassing b on a.PaketProgramBeliPassingID=b.PaketProgramBeliPassingID where PaketID=@PaketID and PassingID=@PassingID and PassingDetailID=@PassingDetailID  ", new { PaketID = item.PaketID, PassingID = item.PassingID, PassingDetailID = item.PassingDetailID });
                                        // Ranks within that same passing choice by Nilai
                                        // descending, joining TryoutKuPassing rather than the
                                        // table used for the count above.
                                        var rankingFromMinat = cn.QueryFirstOrDefault<TryoutKuHasilPaketDTO>("select RankingFromMinat from ( select ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS RankingFromMinat,a.TryoutKuID from TempTryoutKuHasilPaket  a inner join TryoutKuPassing b on a.TryoutKuPassingID=b.TryoutKuPassingID where PaketID=@PaketID and PassingID=@PassingID and PassingDetailID=@PassingDetailID  ) A WHERE TryoutKuID=@TryoutKuID", new { PaketID = item.PaketID, TryoutKuID = item.TryoutKuID, PassingID = item.PassingID, PassingDetailID = item.PassingDetailID });
                                        // If this result is absent from the ranked set, the
                                        // participant count is used as its rank, placing it last;
                                        // for example, 12 peers give rank 12.
                                        if (rankingFromMinat == null)
                                        {
                                            item.RankingFromMinat = item.PesertaFromMinat;
                                        }
                                        else
                                        {
                                            item.RankingFromMinat = rankingFromMinat.RankingFromMinat;
                                        }
                                    }
                                    // Passing details are loaded by JadwalUjianAbsensiID, for
                                    // ranked rows only.
                                    item.DetailPassing = await tryoutKuManager.GetPassing(item.JadwalUjianAbsensiID);
                                }
                            }

                        }
                    }
                    else
                    {
                        // Selects the PaketProgramDetail rows of the package program this tryoutKu
                        // belongs to; each row names one JadwalUjianID.
                        string query = "select ppd.* from PaketProgram pp inner join PaketProgramDetail ppd on pp.PaketProgramID = ppd.PaketProgramID inner join tryoutKu ppb on pp.paketProgramID=ppb.paketProgramID where ppb.tryoutKuID = @tryoutKuID ";
                        if (value.JadwalUjianID > 0)
                        {
                            query += " and ppd.JadwalUjianID=@JadwalUjianID ";
                        }

                        var paketDetails = cn.Query<PaketProgramDetailView>(query, new { tryoutKuID = tryoutKuID, JadwalUjianID = value.JadwalUjianID }).ToList();
                        if (paketDetails != null)
                        {
                            foreach (var jenis in paketDetails)
                            {
                                // The schedule's Jenis becomes the JenisUjian id and its enum
                                // name; a missing Jenis maps to 0.
                                var jadwal = jadwalUjianManager.GetById(jenis.JadwalUjianID, currentUser.MemberID);
                                var jenisId = jadwal.Jenis.GetValueOrDefault();
                                var jenisName = ((JenisUjianEnum)jenisId).ToString();

                                // Gets this user's attendance for the schedule. Its Sequence later
                                // decides whether a first-attempt row is added as well.
                                var absen = jadwalUjianAbsensiManager.Get(jenis.JadwalUjianID, currentUser.UserID, currentUser.MemberID);
                                if (absen != null)
                                {
                                    // Only attendance with StatusID 3 produces a row, and only
                                    // when it has at least one score row.
                                    if (absen.StatusID == 3)
                                    {
                                        var details = jadwalUjianNilaiManager.GetByAbsensiId(absen.JadwalUjianAbsensiID, currentUser.MemberID);
                                        if (details.Any())
                                        {
                                            var record = new TryoutKuHasilPaketDTO();
                                            record.Tipe = paketProgram.Tipe;
                                            record.PaketID = jadwal.PaketID.GetValueOrDefault();
                                            record.JadwalUjianID = jenis.JadwalUjianID;
                                            record.Durasi = jadwal.Durasi;
                                            // Falls back to the current UTC time when the schedule
                                            // has no date.
                                            record.Tanggal = (DateTime)(jadwal.Tanggal == null ? utcNow : jadwal.Tanggal);
                                            record.NamaPaket = jadwal.NamaPaket;
                                            // Nilai is the sum of all subject Skor values, rounded
                                            // to 2 places. PersentaseBenar below is their average
                                            // rounded to 1 place; for example, 66.67 and 80 give
                                            // 73.3.
                                            record.Nilai = Math.Round(details.Sum(x => x.Skor).GetValueOrDefault(), 2);
                                            record.ShowRank = true;
                                            record.HasilStatus = GetHasilStatus(paketProgram.Tipe, details);
                                            record.PaketProgramID = tryoutku.PaketProgramID;
                                            record.JenisUjianId = jenisId;
                                            record.JenisUjianName = jenisName;
                                            // Both ranking fields take the attendance's package
                                            // rank, and both participant counts take the
                                            // schedule's TotalSiswa; this path has no separate
                                            // minat ranking.
                                            record.RankingFromPaket = absen.RankingPaket.GetValueOrDefault();
                                            record.RankingFromMinat = absen.RankingPaket.GetValueOrDefault();
                                            record.PesertaFromMinat = jadwal.TotalSiswa.GetValueOrDefault();
                                            record.PesertaFromPaket = jadwal.TotalSiswa.GetValueOrDefault();
                                            record.Sequence = absen.Sequence.GetValueOrDefault();
                                            record.JadwalUjianAbsensiID = absen.JadwalUjianAbsensiID;
                                            record.PersentaseBenar = Math.Round(details.Average(x => x.PersentaseBenar).GetValueOrDefault(), 1);

                                            records.Add(record);
                                        }

                                    }

                                    // Adds the first attempt when this attendance is a retake, so
                                    // a Sequence 2 attendance yields two rows: the latest attempt
                                    // and Sequence 1. A null Sequence compares false and adds
                                    // nothing.
                                    if (absen.StatusID == 3)
                                    {
                                        if (absen.Sequence > 1)
                                        {
                                            //sequence pertama
                                            var firstAbsen = jadwalUjianAbsensiManager.GetBySequence(1, jenis.JadwalUjianID, currentUser.UserID, currentUser.MemberID);
                                            // Built exactly like the row above, but from
                                            // firstAbsen and its own score rows; if either is
                                            // missing, nothing is added.
                                            if (firstAbsen != null)
                                            {
                                                var detailsFirst = jadwalUjianNilaiManager.GetByAbsensiId(firstAbsen.JadwalUjianAbsensiID, currentUser.MemberID);
                                                if (detailsFirst.Any())
                                                {
                                                    var record = new TryoutKuHasilPaketDTO();
                                                    record.Tipe = paketProgram.Tipe;
                                                    record.PaketID = jadwal.PaketID.GetValueOrDefault();
                                                    record.JadwalUjianID = jenis.JadwalUjianID;
                                                    record.Durasi = jadwal.Durasi;
                                                    record.Tanggal = (DateTime)(jadwal.Tanggal == null ? utcNow : jadwal.Tanggal);
                                                    record.NamaPaket = jadwal.NamaPaket;
                                                    record.Nilai = Math.Round(detailsFirst.Sum(x => x.Skor).GetValueOrDefault(), 2);
                                                    record.ShowRank = true;
                                                    record.HasilStatus = GetHasilStatus(paketProgram.Tipe, detailsFirst);
                                                    record.PaketProgramID = tryoutku.PaketProgramID;
                                                    record.JenisUjianId = jenisId;
                                                    record.JenisUjianName = jenisName;
                                                    record.RankingFromPaket = firstAbsen.RankingPaket.GetValueOrDefault();
                                                    record.RankingFromMinat = firstAbsen.RankingPaket.GetValueOrDefault();
                                                    record.PesertaFromMinat = jadwal.TotalSiswa.GetValueOrDefault();
                                                    record.PesertaFromPaket = jadwal.TotalSiswa.GetValueOrDefault();
                                                    record.Sequence = firstAbsen.Sequence.GetValueOrDefault();
                                                    record.JadwalUjianAbsensiID = firstAbsen.JadwalUjianAbsensiID;
                                                    record.PersentaseBenar = Math.Round(detailsFirst.Average(x => x.PersentaseBenar).GetValueOrDefault(), 1);

                                                    records.Add(record);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // Runs over rows from either path; on an empty list it does nothing.
                if (value.IncDetailHasil)
                {
                    foreach (var item in records)
                    {
                        // UTBK kinds read stored per-subject rows for this user and schedule from
                        // TempNilaiUjianUTBK, ordered by Seq ascending.
                        if (item.JenisUjianId == (int)JenisUjianEnum.UTBK || item.JenisUjianId == (int)JenisUjianEnum.UTBKDetail || item.JenisUjianId == (int)JenisUjianEnum.UTBKDetailRampung)
                        {
                            string query = "select * from TempNilaiUjianUTBK a ";
                            query += " WHERE a.UserID=@UserID and a.jadwalUjianID=@jadwalUjianID";
                            query += " ORDER BY row_number() OVER (ORDER BY [Seq] asc)  ";

                            item.DetailHasil = cn.Query<HasilTryoutDTO>(query, new { UserID = currentUser.UserID, jadwalUjianID = item.JadwalUjianID }).ToList();
                        }
                        else if (item.JenisUjianId == (int)JenisUjianEnum.TKA)
                        {
                            // Each TKA score row becomes a detail using its PaketPelajaran.
                            // Subjects whose paket Jenis is 2 are kept only when they match
                            // PilihanPelajaran1 or PilihanPelajaran2 of the attendance.
                            List<HasilTryoutDTO> details = new();
                            // Excluded IDs are collected during the loop and removed afterwards,
                            // in one pass.
                            List<int> excludeIds = new();
                            var absen = jadwalUjianAbsensiManager.GetById(item.JadwalUjianAbsensiID, currentUser.MemberID);
                            jadwalUjianNilaiManager.GetByAbsensiId(item.JadwalUjianAbsensiID, currentUser.MemberID).ForEach(x =>
                            {
                                var paket = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                                if (paket.Jenis == 2)
                                {
                                    if (!(paket.PaketPelajaranID == absen.PilihanPelajaran1 || paket.PaketPelajaranID == absen.PilihanPelajaran2))
                                    {
                                        excludeIds.Add(paket.PaketPelajaranID);
                                    }
                                }
                                details.Add(new HasilTryoutDTO()
                                {
                                    Benar = x.Benar.GetValueOrDefault(),
                                    Salah = x.Salah.GetValueOrDefault(),
                                    Passing = paket.Passing.GetValueOrDefault(),
                                    NamaPelajaran = x.NamaPelajaran,
                                    PaketPelajaranID = x.PaketPelajaranID,
                                    NilaiAkhir = Math.Round(x.PersentaseBenar.GetValueOrDefault(), 1),
                                    JumlahSoal = paket.JumlahSoal,
                                    PersentaseBenar = Math.Round(x.PersentaseBenar.GetValueOrDefault(), 1)
                                });
                            });
                            // Removes every detail with an excluded PaketPelajaranID, including
                            // repeated rows for the same subject.
                            details.RemoveAll(x => excludeIds.Contains(x.PaketPelajaranID));
                            item.DetailHasil = details;
                            // Replaces the summed Nilai with the rounded average PersentaseBenar
                            // of the kept subjects; for example, kept subjects at 80 and 70 plus
                            // one dropped subject give 75. If nothing is kept, the average is null
                            // and Nilai becomes 0.
                            item.Nilai = Math.Round(details.Average(x => x.PersentaseBenar).GetValueOrDefault(), 1);
                        }
                        else
                        {
                            // All other kinds keep the existing Nilai and report each subject's
                            // raw Skor as both NilaiUTBK and NilaiAkhir.
                            List<HasilTryoutDTO> details = new();
                            jadwalUjianNilaiManager.GetByAbsensiId(item.JadwalUjianAbsensiID, currentUser.MemberID).ForEach(x =>
                            {
                                var paket = paketManager.GetPaketPelajaranById(x.PaketPelajaranID);
                                details.Add(new HasilTryoutDTO()
                                {
                                    Benar = x.Benar.GetValueOrDefault(),
                                    Salah = x.Salah.GetValueOrDefault(),
                                    NilaiUTBK = x.Skor.GetValueOrDefault(),
                                    Passing = paket.Passing.GetValueOrDefault(),
                                    NamaPelajaran = x.NamaPelajaran,
                                    PaketPelajaranID = x.PaketPelajaranID,
                                    NilaiAkhir = x.Skor.GetValueOrDefault(),
                                    JumlahSoal = paket.JumlahSoal,
                                    PersentaseBenar = Math.Round(x.PersentaseBenar.GetValueOrDefault(), 1)
                                });
                            });
                            item.DetailHasil = details;
                        }
                    }
                }
            }

            // Nothing here sorts the list. On the non-Tipe-1 path, each schedule contributes its
            // latest attempt first, followed by its first attempt.
            return records;
        }
    }
}
