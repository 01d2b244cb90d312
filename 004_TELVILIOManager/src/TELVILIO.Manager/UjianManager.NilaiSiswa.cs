/*
 * Builds the score report of one student for one exam schedule, returning null when the student is
 * not found among that schedule's class-session students. It reads the schedule's subjects and
 * question counts, the student's stored scores per subject and, on request, the branch averages
 * and the wrong-answer chapters. It then assembles one detail row per subject, derives totals,
 * percentages and a group-weighted final score, and judges passing against either a passing list
 * or the per-subject passing values. The fixed code tables built at the start drive the row
 * ordering, the two-group split and the statistics attached to each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using FluentValidation;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using TELVILIO.Common.Const;
using TELVILIO.Common.Exceptions;
using MongoDB.Driver;
using MongoDB.Bson;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using System.Data;
using System.Net.Http;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Web;
using static TELVILIO.Common.Const.Constants;

namespace TELVILIO.Manager
{
    public partial class UjianManager
    {
        public List<NilaiSiswaDTO> GetNilaiSiswa(long id, int siswaID, int memberID, bool incDetail = false)
        {
            // The student may be absent, leaving userID and siswaCabangId null; both are only used
            // as filters further down, so no exception comes from here.
            var user = context.Siswas.Where(q => q.MemberID == memberID && q.SiswaID == siswaID).FirstOrDefault();
            var userID = user?.UserID;
            var siswaCabangId = user?.CabangID;
            // Fixed code table: Id gives each subject code its display Sequence, and Ids 1–4
            // versus 5–7 split the subjects into the two groups that get weighted 45/55 at the
            // end.
            var gabunganTpsTkl = new List<SimpleListDto>
            {
                new SimpleListDto { Id = 1, Kode = "PU" },
                new SimpleListDto { Id = 2, Kode = "PPU" },
                new SimpleListDto { Id = 3, Kode = "PBM" },
                new SimpleListDto { Id = 4, Kode = "PK" },
                new SimpleListDto { Id = 5, Kode = "LIND" },
                new SimpleListDto { Id = 6, Kode = "LING" },
                new SimpleListDto { Id = 7, Kode = "PM" },
            };
            // Fixed per-code values matched on Sequence == subject Kode and copied unchanged into
            // each detail row; a code not listed leaves both fields null.
            var statitikNilai = new List<dynamic>
            {
                new { Sequence = "PU", LtmptTahunLalu = 566.61, Q3 = 500.00 },
                new { Sequence = "PPU", LtmptTahunLalu = 569.16, Q3 = 500.00 },
                new { Sequence = "PBM", LtmptTahunLalu = 569.48, Q3 = 500.00 },
                new { Sequence = "PK", LtmptTahunLalu = 555.80, Q3 = 500.00 },
                new { Sequence = "LIND", LtmptTahunLalu = 559.54, Q3 = 500.00 },
                new { Sequence = "LING", LtmptTahunLalu = 571.30, Q3 = 500.02 },
                new { Sequence = "PM", LtmptTahunLalu = 555.99, Q3 = 500.01 }
            };
            var tps = gabunganTpsTkl.Where(q => q.Id <= 4).ToList();
            var tkl = gabunganTpsTkl.Where(q => q.Id > 4).ToList();
            // Loaded by id alone, without the member filter, so only Jenis is read from it; a
            // missing schedule stops the whole call with an ApiException.
            var jadwal = context.JadwalUjians.FirstOrDefault(x => x.JadwalUjianID == id) ?? throw new Common.Exceptions.ApiException("Jadwal tidak ditemukan.");
            // One row per subject of the schedule's package: Count is the number of questions and
            // AvgPoinBenar the mean SkorBenar of those questions. Because these are inner joins, a
            // subject with no questions yields no row and therefore no detail line.
            var data = context.JadwalUjians.Where(j => j.JadwalUjianID == id && j.MemberID == memberID)
                .Join(context.PaketPelajarans, j => j.PaketID, pp => pp.PaketID, (j, pp) => new { j, pp })
                .Join(context.Pelajarans, jpp => jpp.pp.PelajaranID, p => p.PelajaranID, (jpp, p) => new { jpp, p })
                .Join(context.Soals, jppp => jppp.jpp.pp.PaketPelajaranID, s => s.PaketPelajaranID, (jppp, s) => new { jppp, s })
                .GroupBy(x => new
                {
                    x.jppp.jpp.pp.PaketPelajaranID,
                    x.jppp.p.Nama,
                    x.jppp.p.Kode,
                    x.jppp.p.NilaiPassing,
                })
                .Select(grp => new
                {
                    grp.Key.PaketPelajaranID,
                    grp.Key.Kode,
                    grp.Key.Nama,
                    grp.Key.NilaiPassing,
                    Count = grp.Count(),
                    AvgPoinBenar = grp.Average(q => q.s.SkorBenar),
                }).ToList();
            // Number of subjects; the divisor of Ratarata, with 0 guarded there.
            var capacity = data.Count;

            // The student's stored results per subject for this schedule; null Benar, Salah, Skor
            // or Passing become 0 here, so later code never sees nulls in these rows.
            var nilaiSiswa = context.JadwalUjians.Where(j => j.JadwalUjianID == id && j.MemberID == memberID)
            .Join(context.JadwalUjianAbsensis, j => j.JadwalUjianID, ju => ju.JadwalUjianID, (j, ju) => new { j, ju })
            .Join(context.JadwalUjianNilais, jju => jju.ju.JadwalUjianAbsensiID, ni => ni.JadwalUjianAbsensiID, (jju, ni) => new { jju, ni })
            .Join(context.PaketPelajarans, jjun => jjun.ni.PaketPelajaranID, pp => pp.PaketPelajaranID, (jjun, pp) => new { jjun, pp })
            .Join(context.Pelajarans, jjpp => jjpp.pp.PelajaranID, pl => pl.PelajaranID, (jjpp, pl) => new NilaiSiswaDTO
            {
                JadwalUjianAbsensiID = jjpp.jjun.jju.ju.JadwalUjianAbsensiID,
                SiswaID = jjpp.jjun.jju.ju.SiswaID,
                NamaPelajaran = pl.Nama,
                KodePelajaran = pl.Kode,
                PaketPelajaranID = jjpp.jjun.ni.PaketPelajaranID,
                Benar = jjpp.jjun.ni.Benar ?? 0,
                Salah = jjpp.jjun.ni.Salah ?? 0,
                Nilai = jjpp.jjun.ni.Skor ?? 0,
                Passing = jjpp.jjun.ni.Passing ?? 0,
            }).Where(d => d.SiswaID == siswaID).ToList();

            var averageNilaiCabang = new List<AvgNilaiCabangDto>();
            var kantongSalah = new List<KantongSalahDto>();
            // Branch averages and wrong-answer chapters are only queried on request; otherwise
            // both stay empty lists, so RerataAngkatan becomes 0 and BabSalah an empty list in
            // every row.
            if (incDetail)
            {
                // Mean Skor per subject over all attendances of this schedule in the student's
                // branch whose StatusID is 3.
                averageNilaiCabang = context.JadwalUjians
                .Join(context.JadwalUjianAbsensis, j => j.JadwalUjianID, ju => ju.JadwalUjianID, (j, ju) => new { j, ju })
                .Join(context.JadwalUjianNilais, jju => jju.ju.JadwalUjianAbsensiID, ni => ni.JadwalUjianAbsensiID, (jju, ni) => new { jju.j, jju.ju, ni })
                .Join(context.PaketPelajarans, jjun => jjun.ni.PaketPelajaranID, pp => pp.PaketPelajaranID, (jjun, pp) => new { jjun.j, jjun.ju, jjun.ni, pp })
                .Join(context.Pelajarans, jjpp => jjpp.pp.PelajaranID, pl => pl.PelajaranID, (jjpp, pl) => new
                {
                    PaketPelajaranID = jjpp.ni.PaketPelajaranID,
                    Nilai = jjpp.ni.Skor ?? 0,
                    Cabang = jjpp.j.CabangID,
                    MemberID = jjpp.j.MemberID,
                    JadwalUjianID = jjpp.j.JadwalUjianID,
                    AbsensiStatusID = jjpp.ju.StatusID,
                }).Where(q => q.Cabang == siswaCabangId && q.MemberID == memberID && q.JadwalUjianID == id && q.AbsensiStatusID == 3)
                .GroupBy(g => new { g.PaketPelajaranID })
                .Select(s => new AvgNilaiCabangDto
                {
                    PaketPelajaranID = s.Key.PaketPelajaranID,
                    Rerata = s.Average(a => a.Nilai),
                })
                .ToList();

                // Takes the first attendance of the student; if there is none, the default value
                // is used and the Kantong query is expected to match nothing.
                var jadwalUjianAbsensiId = nilaiSiswa.Select(s => s.JadwalUjianAbsensiID).FirstOrDefault();
                // Kantong entries with Nilai 0 made by this user for that attendance, grouped so
                // each (Bab, subject) pair appears once.
                kantongSalah = context.Kantongs.Where(q => q.CreatedBy == userID && q.MemberID == memberID && q.JadwalUJianAbsensiID == jadwalUjianAbsensiId && q.Nilai == 0).GroupBy(s => new
                {
                    s.Soal.Bab,
                    s.Soal.PaketPelajaranID,
                })
                .Select(s => new KantongSalahDto
                {
                    Bab = s.Key.Bab,
                    PaketPelajaranID = s.Key.PaketPelajaranID ?? 0,
                }).ToList();
            }

            // Identity rows for the requested student, found through the schedule's class session
            // and the linked user; these become the returned items.
            var dataSiswa = context.JadwalUjians.Where(j => j.JadwalUjianID == id && j.MemberID == memberID)
                .Join(context.Siswas, j => j.KelasSesiID, si => si.KelasSesiID, (j, si) => new { j, si })
                .Join(context.Users, jsi => jsi.si.UserID, us => us.UserID, (jsi, us) => new NilaiSiswaDTO
                {
                    Username = us.Username,
                    SiswaID = (int)jsi.si.SiswaID,
                    Nama = jsi.si.Nama,
                    NamaPaket = jsi.j.Paket.Nama,
                    TanggalUjian = (DateTime?)jsi.j.Tanggal,
                    Cabang = jsi.si.Cabang.Nama,
                })
                .Where(g => g.SiswaID == siswaID)
                .ToList();

            if (dataSiswa.Any() == false)
            {
                return null;
            }

            foreach (var item in dataSiswa)
            {
                // Only this student's scores, matched to subjects one by one below.
                var listNilai = nilaiSiswa.Where(r => r.SiswaID == item.SiswaID).ToList();

                item.Details = new List<NilaiSummaryDTO>();
                // Unweighted mean of the per-subject means, used later to turn a score gap into a
                // number of questions.
                var avgSkorBenar = data.Average(q => q.AvgPoinBenar);
                // Rows come from the subject list, not from the scores, so a subject the student
                // has no score for still appears with zeros and the subject's own NilaiPassing.
                data.ForEach(pp =>
                {

                    var nilai = listNilai.FirstOrDefault(s => s.PaketPelajaranID == pp.PaketPelajaranID);
                    var listKosongBab = kantongSalah.Where(q => q.PaketPelajaranID == pp.PaketPelajaranID).Select(q => q.Bab).ToList();
                    var avgNilaiCbg = averageNilaiCabang.FirstOrDefault(s => s.PaketPelajaranID == pp.PaketPelajaranID);
                    var statistik = statitikNilai.FirstOrDefault(s => s.Sequence == pp.Kode);
                    // Kosong example: 20 questions, 12 right, 5 wrong gives 20 - 17 = 3; with no
                    // score row the sum is null, becomes 0, and all 20 count as blank.
                    item.Details.Add(new NilaiSummaryDTO
                    {
                        JadwalUjianAbsensiID = nilai?.JadwalUjianAbsensiID ?? 0,
                        Pelajaran = nilai?.NamaPelajaran ?? pp.Nama,
                        KodePelajaran = nilai?.KodePelajaran ?? pp.Kode,
                        Benar = nilai?.Benar ?? 0,
                        Salah = nilai?.Salah ?? 0,
                        Nilai = nilai?.Nilai ?? 0,
                        Passing = nilai?.Passing ?? pp.NilaiPassing,
                        JumlahSoal = pp.Count,
                        Kosong = pp.Count - ((nilai?.Benar + nilai?.Salah) ?? 0),
                        Sequence = gabunganTpsTkl.FirstOrDefault(q => q.Kode == pp.Kode)?.Id ?? 0,
                        BabSalah = listKosongBab,
                        RerataAngkatan = Math.Round(avgNilaiCbg?.Rerata ?? 0, 2),
                        NilaiQ3 = statistik?.Q3,
                        LmtmptTahunLalu = statistik?.LtmptTahunLalu,
                    });
                });

                // Mean score over subjects, e.g. 3 subjects summing to 1500 give 500.00; with no
                // subjects it is 0 instead of a division by zero.
                item.Ratarata = ((double)(capacity == 0 ? 0 : Math.Round((double)item.Details.Sum(x => x.Nilai) / (double)capacity, 2)));
                item.TotalNilai = (double)item.Details.Sum(x => x.Nilai);

                var detailPassing = new List<NilaiDetailPassingDto>();
                // Jenis 3 takes its pass/fail entries from GetPassingList for the student's
                // average score; other kinds get a single entry built from the subject passing
                // values.
                if (jadwal.Jenis == 3)
                {
                    // A null result is replaced by an empty list, so the null check below only
                    // ever sees the empty case.
                    detailPassing = GetPassingList(user, item.Ratarata) ?? new List<NilaiDetailPassingDto>();
                    if (detailPassing == null || detailPassing.Count == 0)
                    {
                        // The list is padded to at least two entries; placeholders are named "-"
                        // so the gap loop further down skips them.
                        detailPassing = new List<NilaiDetailPassingDto>
                        {
                            new NilaiDetailPassingDto { NamaUniversitas = "-", Lulus = false },
                            new NilaiDetailPassingDto { NamaUniversitas = "-", Lulus = false },
                        };
                    }
                    else if (detailPassing.Count == 1)
                    {
                        detailPassing.Add(new NilaiDetailPassingDto { NamaUniversitas = "-", Lulus = false });
                    }

                    // The student passes when any entry from the passing list says so.
                    item.Lulus = detailPassing.Any(x => x != null && x.Lulus == true);
                }
                else
                {
                    // Other kinds pass only when every subject reaches its own passing value, a
                    // null passing value counting as 0.
                    item.Lulus = item.Details.All(x => x.Nilai >= (x.Passing ?? 0));
                    // NamaUniversitas is empty, not "-", so the gap loop below still processes
                    // this entry against the summed passing values.
                    detailPassing.Add(new NilaiDetailPassingDto
                    {
                        Jenis = jadwal.Jenis,
                        Lulus = item.Lulus.GetValueOrDefault(),
                        PassingGrade = data.Sum(x => x.NilaiPassing ?? 0),
                        NamaUniversitas = string.Empty,
                        Jurusan = string.Empty,
                    });
                }
                item.DetailPassing = detailPassing;

                // Codes missing from the code table get Sequence 0 and so sort first.
                item.Details = item.Details.OrderBy(q => q.Sequence).ToList();

                item.Summary = new NilaiSummaryDetailDto
                {
                    Benar = item.Details.Sum(q => q.Benar),
                    Salah = item.Details.Sum(q => q.Salah),
                    Kosong = item.Details.Sum(q => q.Kosong),
                    JumlahSoal = item.Details.Sum(q => q.JumlahSoal),
                    PersentaseBenar = 0,
                    PersentaseSalah = 0,
                    PersentaseKosong = 0,
                };

                if (item.Summary.JumlahSoal > 0)
                {
                    // Example: 12 right out of 40 questions gives 1200 / 40.0 = 30.00; with no
                    // questions all three stay 0.
                    item.Summary.PersentaseBenar = Math.Round((item.Summary.Benar * 100) / (double)item.Summary.JumlahSoal, 2);
                    item.Summary.PersentaseSalah = Math.Round((item.Summary.Salah * 100) / (double)item.Summary.JumlahSoal, 2);
                    item.Summary.PersentaseKosong = Math.Round((item.Summary.Kosong * 100) / (double)item.Summary.JumlahSoal, 2);
                }

                // Each group keeps only the rows whose code belongs to it, ordered by the code
                // table's Id.
                var tpsDetails = item.Details.Where(d => tps.Any(x => x.Kode == d.KodePelajaran)).OrderBy(d => tps.First(x => x.Kode == d.KodePelajaran).Id).ToList();
                var tklDetails = item.Details.Where(d => tkl.Any(x => x.Kode == d.KodePelajaran)).OrderBy(d => tkl.First(x => x.Kode == d.KodePelajaran).Id).ToList();

                // With both groups present the final score weights the group means 45/55, e.g.
                // means 500 and 600 give 225 + 330 = 555; otherwise a single group holds every row
                // and its score is the plain sum, not a mean.
                if (tpsDetails.Count > 0 && tklDetails.Count > 0)
                {
                    item.DetailGroup = new List<NilaiDetailGroupDto>
                    {
                        new NilaiDetailGroupDto
                        {
                            Nilai = Math.Round(tpsDetails.Sum(q => q.Nilai) / tpsDetails.Count, 2),
                            Items = tpsDetails,
                        },
                        new NilaiDetailGroupDto
                        {
                            Nilai = Math.Round(tklDetails.Sum(q => q.Nilai) / tklDetails.Count, 2),
                            Items = tklDetails,
                        },
                    };
                    item.Summary.Nilai = Math.Round((item.DetailGroup[0].Nilai * 45 / 100) + (item.DetailGroup[1].Nilai * 55 / 100), 2);
                }
                else
                {
                    item.DetailGroup = new List<NilaiDetailGroupDto>
                    {
                        new NilaiDetailGroupDto
                        {
                            Nilai = item.Details.Sum(q => q.Nilai),
                            Items = item.Details,
                        },
                    };
                    item.Summary.Nilai = item.DetailGroup[0].Nilai;
                }

                // Recomputes each real passing entry against the final Summary.Nilai; GapSoal
                // turns the gap into questions using avgSkorBenar, e.g. gap -65 with mean 20 gives
                // Ceiling(-3.25) = -3, and 0 when the mean is 0.
                item.DetailPassing.ForEach(i =>
                {
                    if (i.NamaUniversitas == "-")
                    {
                        return;
                    }
                    try
                    {
                        double nilaiAnda = item.Summary?.Nilai ?? 0;
                        double passingGrade = i.PassingGrade;
                        i.Lulus = (nilaiAnda >= passingGrade);
                        i.Gap = Math.Round(nilaiAnda - passingGrade, 2);
                        i.GapSoal = avgSkorBenar == 0 ? 0 : Math.Ceiling((double)(i.Gap / avgSkorBenar));
                    }
                    catch
                    {
                        // Any failure in the computation leaves the entry as not passed with zero
                        // gaps instead of aborting the report.
                        i.Lulus = false;
                        i.Gap = 0;
                        i.GapSoal = 0;
                    }
                });

                // The summary always uses a fixed 600 as its own passing mark, independent of the
                // subject passing values and the passing list.
                item.Summary.Passing = (double)600;
                item.Summary.Lulus = item.Summary.Nilai >= item.Summary.Passing;
            }

            // Highest TotalNilai first.
            return dataSiswa.OrderByDescending(x => x.TotalNilai).ToList();
        }
    }
}
