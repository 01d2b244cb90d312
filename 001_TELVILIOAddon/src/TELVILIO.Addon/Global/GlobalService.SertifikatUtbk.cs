/*
 * Assembles one student's UTBK certificate data. It reads the student's tryout results through the
 * GLOBAL connection, joining tables in the database named by dbName, then loads per-subject scores
 * for those exam schedules. It lays them out against the subject list of the first result's paket.
 * Scores and totals become five-slot lists ordered by session. Each slot's total is checked
 * against the student's own passing targets, and against all passing entries to pick up to three
 * more. With no results, only the student is returned.
 */
using Dapper;
using TELVILIO.Addon.Global.Model;
using TELVILIO.Common;
using TELVILIO.Common.Models;
using TELVILIO.Manager;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TELVILIO.Addon.Global
{
    public partial class GlobalService
    {
        public SertifikatUTBKResult GetForSertifikatUTBK(RankingRequestDTO request, CurrentUser currentUser)
        {
            var memberId = currentUser.MemberID;

            var resultRankOnly = new List<ReportUTBKDTO>();

            GetDataPassing(currentUser.MemberID);
            // siswa is fetched before any query runs, so it is returned even when the student has
            // no results.
            var siswa = siswaManager.GetById(request.SiswaID, currentUser.MemberID);

            using (var conn = GetOpenConnection("GLOBAL"))
            {
                // ROW_NUMBER is applied after the WHERE filter, so Ranking orders only this
                // student's own rows by Nilai, highest first; the JadwalUjian join supplies Sesi,
                // which orders every five-slot list below.
                var sqlBuilder = "SELECT * FROM ( SELECT ROW_NUMBER() OVER(ORDER BY Nilai DESC) AS Ranking,temp.SiswaID,temp.JadwalUjianID,temp.Nilai,temp.HasilStatus,temp.NamaSiswa,temp.NamaUniversitas,temp.Jurusan, temp.PaketID, j.Sesi from TempTryoutKuHasilPaket temp ";
                sqlBuilder += " inner join " + dbName + ".dbo.JadwalUjian j on j.JadwalUjianID = temp.JadwalUjianID";
                sqlBuilder += " inner join " + dbName + ".dbo.Siswa s on temp.SiswaID=s.SiswaID where temp.SiswaID=@siswaID";

                // For role code C the student must also be in the caller's CabangID, otherwise no
                // rows come back and the early return below is taken.
                if (currentUser.RoleCode == "C")
                {
                    sqlBuilder += " and s.CabangID=@cabangID";
                }

                sqlBuilder += " ) A ";

                resultRankOnly = conn.Query<ReportUTBKDTO>(sqlBuilder, new { siswaID = request.SiswaID, cabangID = currentUser.CabangID }).ToList();

                if (resultRankOnly == null || !resultRankOnly.Any())
                {
                    return new SertifikatUTBKResult
                    {
                        Siswa = siswa,
                    };
                }

                // The first row's PaketID decides the subject list used for every row, so scores
                // for subjects outside that paket are ignored.
                var paket = paketManager.GetById(resultRankOnly.FirstOrDefault()?.PaketID ?? 0, memberId);

                var jadwalUjianId = resultRankOnly
                    .GroupBy(x => x.JadwalUjianID)
                    .Select(x => x.Key)
                    .ToList();

                // Distinct schedule ids, for example 12 and 15, become the text "12,15" inside the
                // IN list of the next query.
                var tempJadwalIds = string.Join(",", jadwalUjianId.Select(x => x.ToString()).ToArray());

                sqlBuilder = "SELECT PelajaranID,NamaPelajaran,NilaiUTBK,Benar,Salah,SiswaID,PaketPelajaranID, temp.JadwalUjianID FROM TempNilaiUjianUTBK temp WHERE temp.SiswaID=@siswaID and temp.JadwalUjianID in (" + tempJadwalIds + ")";
                var resultNilaiUTBK = conn.Query<RankingDetailDTO>(sqlBuilder, new { siswaID = request.SiswaID }).ToList();

                foreach (var record in resultRankOnly)
                {
                    var nilai = resultNilaiUTBK.Where(x => x.SiswaID == record.SiswaID).ToList();

                    var details = new List<RankingDetailDTO>();

                    // Each row gets exactly one detail per paket subject, in paket order: a
                    // fetched score is reused and tagged with the row's Sesi, and a missing one
                    // becomes a zero entry.
                    foreach (var paketPelajaran in paket.DataPaketPelajaran)
                    {
                        var sama = nilai.FirstOrDefault(x => x.PelajaranID == paketPelajaran.PelajaranID && x.JadwalUjianID == record.JadwalUjianID);

                        if (sama != null)
                        {
                            sama.UjianSequence = record.Sesi;
                            details.Add(sama);
                        }
                        else
                        {
                            details.Add(new RankingDetailDTO
                            {
                                PelajaranID = paketPelajaran.PelajaranID,
                                PaketPelajaranID = paketPelajaran.PelajaranID,
                                NamaPelajaran = paketPelajaran.NamaPelajaran,
                                Benar = 0,
                                Salah = 0,
                                NilaiUTBK = 0,
                                UjianSequence = record.Sesi
                            });
                        }
                    }

                    record.Details = details;
                }

                var details1 = resultRankOnly.SelectMany(s => s.Details).ToList();
                // Per subject, scores from all rows are sorted by session and padded with nulls or
                // cut to five: sessions scoring 600 and 650 give [600, 650, null, null, null].
                var detail = paket.DataPaketPelajaran
                    .Select(s => new SertifikatUTBKDetail
                    {
                        NamaPelajaran = s.NamaPelajaran,
                        NilaiUTBK = details1.Where(q => q.PelajaranID == s.PelajaranID).OrderBy(q => q.UjianSequence).Select(q => (double?)q.NilaiUTBK)
                            .Concat(Enumerable.Repeat<double?>(null, 5)).Take(5).ToList()
                    })
                    .ToList();

                // Row totals follow the same five-slot rule by Sesi; a sixth session is dropped.
                var average = resultRankOnly
                   .OrderBy(s => s.Sesi)
                   .Select(s => (double?)s.Nilai)
                   .Concat(Enumerable.Repeat<double?>(null, 5)).Take(5)
                   .ToList();

                var checkePassing = reportManager.GetSiswaWithPassing(currentUser.MemberID, request.SiswaID)?.FirstOrDefault();
                var passing = new List<SertifikatUTBKPassing>();
                var passingRekomendasi = new List<List<SertifikatUTBKPassing>>
                {
                    new List<SertifikatUTBKPassing>(),
                    new List<SertifikatUTBKPassing>(),
                    new List<SertifikatUTBKPassing>()
                };

                // Without a passing record, passing stays empty and no id is excluded from the
                // recommendations below.
                if (checkePassing != null)
                {
                    // Each target gets one label per non-null total, padded with empty strings to
                    // five: totals 540 and 610 against grade 600 give Tidak Direkomendasikan,
                    // Direkomendasikan, then three blanks.
                    passing = checkePassing.Passing
                        .Select(s => new SertifikatUTBKPassing
                        {
                            PassingDetailID = s.PassingDetailID,
                            NamaUniversitas = s.NamaUniversitas,
                            NamaJurusan = s.Jurusan,
                            Passing = s.PassingGrade,
                            Keterangan = average.Where(q => q.HasValue).Select(q => q.GetValueOrDefault() >= s.PassingGrade ? "Direkomendasikan" : "Tidak Direkomendasikan")
                                .Concat(Enumerable.Repeat("", 5)).Take(5).ToList()
                        }).ToList();
                }

                var allPassing = reportManager.GetAllPassing(memberId);
                var currentPassingIds = passing.Select(s => s.PassingDetailID).ToList();

                foreach (var item in average)
                {
                    // For one slot, the up to three highest passing grades not above its total,
                    // leaving out the student's own targets; a null or zero slot matches nothing.
                    var skip = (allPassing.Where(q => (item ?? 0) > 0 && q.PassingGrade <= (item ?? 0) && !currentPassingIds.Contains(q.PassingDetailID)).OrderByDescending(q => q.PassingGrade)?.ToList() ?? new List<PassingDetailDTO>()).Take(3).ToList();

                    // List i takes the (i+1)-th best match of each slot, so all three lists end
                    // with five entries, an empty SertifikatUTBKPassing filling slots with fewer
                    // matches.
                    for (var i = 0; i < 3; i++)
                    {
                        if (skip.Count < (i + 1))
                        {
                            passingRekomendasi[i].Add(new SertifikatUTBKPassing());

                            continue;
                        }

                        var single = skip[i];
                        passingRekomendasi[i].Add(new SertifikatUTBKPassing
                        {
                            NamaUniversitas = single.NamaUniversitas,
                            NamaJurusan = single.Jurusan,
                            Passing = single.PassingGrade
                        });
                    }
                }

                return new SertifikatUTBKResult
                {
                    Siswa = siswa,
                    Detail = detail,
                    Average = average,
                    Passing = passing,
                    PassingRekomendasi = passingRekomendasi,
                };
            }
        }
    }
}
