/*
 * Builds a member's report data for one exam schedule and for Socratic ("hitung cepat") attempts.
 * GetNilaiSiswa and GetDetailNilai first check that the schedule belongs to the member and load
 * the package's subjects in Seq order. They then fill one DTO for each attendance row from
 * GetAbsensiSiswa, matching scores or answers in memory. The hitung cepat queries build on each
 * other: AllHitungCepat joins attendance, student and an optional province, and FilterHitungCepat
 * adds the caller's expression and a keyword. GetReportHitungCepat pages that query, and
 * GetAllDetailNilaiHitungCepat sums its score rows per subject.
 */
using System;
using TELVILIO.Common.Models;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;

namespace TELVILIO.Manager
{
    public partial class ReportManager
    {
        #region Hasil Ujian

        /// <summary>
        /// An inner join on SiswaID, so attendance rows without a SiswaID or a matching student are
        /// dropped. Rows come back sorted by student name, which is also the order GetDetailNilai
        /// returns.
        /// </summary>
        private List<NilaiSiswaDTO> GetAbsensiSiswa(long id, int memberID)
        {
            return context.JadwalUjianAbsensis.Where(a => a.JadwalUjianID == id && a.MemberID == memberID)
                .Join(context.Siswas, a => a.SiswaID, s => (int?)s.SiswaID, (a, s) => new NilaiSiswaDTO
                {
                    JadwalUjianAbsensiID = a.JadwalUjianAbsensiID,
                    SiswaID = s.SiswaID,
                    UserID = s.UserID,
                    Nama = s.Nama,
                    Username = s.User.Username,
                    Cabang = s.Cabang.Nama,
                    NamaPaket = a.JadwalUjian.Paket.Nama,
                    TanggalUjian = a.JadwalUjian.Tanggal,
                })
                .OrderBy(x => x.Nama)
                .ToList();
        }

        /// <summary>
        /// nilai tiap siswa (per absensi) pada jadwal ujian, per pelajaran paket beserta passing grade jurusan pilihan siswa
        /// </summary>
        public List<NilaiSiswaDTO> GetNilaiSiswa(long id, int memberID)
        {
            var result = new List<NilaiSiswaDTO>();
            // Filtering on MemberID as well means a schedule of another member gives an empty
            // list, the same as a missing id.
            var jadwal = context.JadwalUjians.FirstOrDefault(x => x.JadwalUjianID == id && x.MemberID == memberID);
            if (jadwal == null)
            {
                return result;
            }

            // The Seq order here becomes the order of each student's Details.
            var pelajarans = context.PaketPelajarans.Where(x => x.PaketID == jadwal.PaketID)
                .OrderBy(x => x.Seq)
                .Select(x => new
                {
                    x.PaketPelajaranID,
                    x.Pelajaran.Nama,
                    x.Pelajaran.Kode,
                    x.Pelajaran.NilaiPassing,
                    x.JumlahSoal,
                })
                .ToList();

            // All score rows of the schedule are loaded in one query and then matched in memory
            // for each student and subject, instead of one query per pair.
            var nilais = context.JadwalUjianNilais.Where(n => n.JadwalUjianAbsensi.JadwalUjianID == id && n.JadwalUjianAbsensi.MemberID == memberID).ToList();
            var passings = GetAllPassing(memberID);
            var siswaPassings = GetSiswaWithPassing(memberID);

            foreach (var item in GetAbsensiSiswa(id, memberID))
            {
                item.Details = new List<NilaiSummaryDTO>();
                foreach (var pp in pelajarans)
                {
                    // A subject with no score row still gets a Details entry, with zero Benar and
                    // Salah and Nilai 0.
                    var nilai = nilais.FirstOrDefault(n => n.JadwalUjianAbsensiID == item.JadwalUjianAbsensiID && n.PaketPelajaranID == pp.PaketPelajaranID);
                    var jumlahSoal = pp.JumlahSoal ?? 0;
                    var benar = nilai?.Benar ?? 0;
                    var salah = nilai?.Salah ?? 0;
                    // Without a stored Kosong, it is derived from the counts: 40 questions, 25
                    // correct and 10 wrong give 5 blank, never below 0. PersentaseBenar for the
                    // same numbers is 25*100/40 = 62.5.
                    item.Details.Add(new NilaiSummaryDTO
                    {
                        JadwalUjianAbsensiID = item.JadwalUjianAbsensiID,
                        JadwalUjianNilaiID = nilai?.JadwalUjianNilaiID ?? 0,
                        PaketPelajaranID = pp.PaketPelajaranID,
                        Pelajaran = pp.Nama,
                        KodePelajaran = pp.Kode,
                        Benar = benar,
                        Salah = salah,
                        Kosong = nilai?.Kosong ?? Math.Max(jumlahSoal - benar - salah, 0),
                        Nilai = nilai?.Skor ?? 0,
                        Passing = nilai?.Passing ?? pp.NilaiPassing,
                        JumlahSoal = jumlahSoal,
                        PersentaseBenar = jumlahSoal > 0 ? Math.Round(benar * 100 / (double)jumlahSoal, 2) : 0,
                    });
                }

                item.Benar = item.Details.Sum(x => x.Benar);
                item.Salah = item.Details.Sum(x => x.Salah);
                item.Kosong = item.Details.Sum(x => x.Kosong);
                item.JumlahSoal = item.Details.Sum(x => x.JumlahSoal);
                // Taken from the summed counts, not by averaging the subject percentages: 10 of 20
                // and 30 of 40 give 40 of 60 = 66.67, not 62.5.
                item.PersentaseBenar = item.JumlahSoal > 0 ? Math.Round(item.Benar * 100 / (double)item.JumlahSoal, 2) : 0;
                item.TotalNilai = item.Details.Sum(x => x.Nilai);
                // The mean of subject scores, e.g. a total of 450 over 3 subjects gives 150. A
                // package with no subjects gives 0.
                item.Ratarata = item.Details.Count == 0 ? 0 : Math.Round(item.TotalNilai / item.Details.Count, 2);

                var siswaPassing = siswaPassings.FirstOrDefault(x => x.SiswaID == item.SiswaID);
                // Each passing grade chosen by the student is checked against Ratarata. Entries
                // GetPassing cannot resolve are dropped, and a student with no choices gets an
                // empty list.
                item.DetailPassing = (siswaPassing?.Passing ?? new List<NilaiDetailPassingDto>())
                    .Select(x => GetPassing(passings, x.PassingDetailID, item.Ratarata))
                    .Where(x => x != null)
                    .ToList();
                // With any passing detail, the student passes if at least one is Lulus. Otherwise
                // every subject's Nilai must reach its Passing, with a null Passing counted as 0.
                // A student with no subjects passes, because All on an empty list is true.
                item.Lulus = item.DetailPassing.Any()
                    ? item.DetailPassing.Any(x => x.Lulus == true)
                    : item.Details.All(x => x.Nilai >= (x.Passing ?? 0));

                result.Add(item);
            }

            // Ranked by TotalNilai, highest first. Equal totals keep the name order, since LINQ
            // ordering is stable.
            return result.OrderByDescending(x => x.TotalNilai).ToList();
        }

        /// <summary>
        /// lembar jawaban tiap siswa (per absensi) pada jadwal ujian: jawaban per soal dalam abjad
        /// </summary>
        public List<NilaiSiswaDTO> GetDetailNilai(long id, int memberID)
        {
            var result = new List<NilaiSiswaDTO>();
            var jadwal = context.JadwalUjians.FirstOrDefault(x => x.JadwalUjianID == id && x.MemberID == memberID);
            if (jadwal == null)
            {
                return result;
            }

            var pelajarans = context.PaketPelajarans.Where(x => x.PaketID == jadwal.PaketID)
                .OrderBy(x => x.Seq)
                .Select(x => new NilaiPelajaranDto
                {
                    PaketPelajaranID = x.PaketPelajaranID,
                    Pelajaran = x.Pelajaran.Nama,
                    Kode = x.Pelajaran.Kode,
                    Count = x.JumlahSoal ?? 0,
                })
                .ToList();

            // All answers of the schedule are read once, ordered by SoalID, and then split per
            // student below.
            var jawabans = context.Kantongs.Where(k => k.JadwalUjianID == id && k.MemberID == memberID)
                .OrderBy(k => k.SoalID)
                .Select(k => new
                {
                    k.JadwalUJianAbsensiID,
                    Detail = new NilaiDetailDto
                    {
                        KantongID = k.KantongID,
                        PaketPelajaranID = k.Soal.PaketPelajaranID,
                        Pelajaran = k.Soal.PaketPelajaran.Pelajaran.Nama,
                        SoalID = k.SoalID,
                        Jawaban = k.Jawaban,
                        UserId = k.CreatedBy,
                        Jenis = k.Soal.Jenis,
                        JawabanEsai = k.JawabanEsai,
                    }
                })
                .ToList();

            foreach (var item in GetAbsensiSiswa(id, memberID))
            {
                // Answers go to a student by CreatedBy matching their UserID. A row with no
                // attendance id goes to every attendance of that user, so a student who sat twice
                // sees it in both.
                item.DetailJawaban = jawabans
                    .Where(k => k.Detail.UserId == item.UserID && (k.JadwalUJianAbsensiID == null || k.JadwalUJianAbsensiID == item.JadwalUjianAbsensiID))
                    .Select(k => k.Detail)
                    .ToList();
                item.DetailJawaban.ForEach(d =>
                {
                    d.SiswaID = item.SiswaID;
                    // SiswaID is set before GetJawabanAbjad runs, and that call receives the
                    // filled detail.
                    d.JawabanAbjad = GetJawabanAbjad(d);
                });
                // The same subject list instance is shared by every student in the result.
                item.DetailPelajaran = pelajarans;
                // The package's total question count, not the number of answers found.
                item.JumlahSoal = pelajarans.Sum(x => x.Count);
                result.Add(item);
            }

            return result;
        }

        #endregion

        #region Hitung Cepat

        private IQueryable<ReportHitungCepatDto> AllHitungCepat(int memberID)
        {
            // Cast to int before the query so that it compares directly with the stored Jenis.
            int socratic = (int)JadwalUjianTipe.Socratic;
            return from a in context.JadwalUjianAbsensis
                   join s in context.Siswas on a.SiswaID equals (int?)s.SiswaID
                   join w in context.Wilayahs on s.ProvinsiID equals (int?)w.WilayahID into ws
                   from w in ws.DefaultIfEmpty()
                   where a.MemberID == memberID && a.JadwalUjian.Jenis == socratic
                   select new ReportHitungCepatDto
                   {
                       JadwalUjianAbsensiID = a.JadwalUjianAbsensiID,
                       Sequence = a.Sequence,
                       SiswaID = s.SiswaID,
                       SiswaNama = s.Nama,
                       PaketNama = a.JadwalUjian.Paket.Nama,
                       PaketID = a.JadwalUjian.PaketID ?? 0,
                       KelasSesiNama = a.JadwalUjian.KelasSesi.Nama,
                       StartUjian = a.StartUjian,
                       EndUjian = a.EndUjian,
                       Username = s.User.Username,
                       StatusID = a.StatusID,
                       LamaPengerjaan = a.LamaPengerjaan,
                       ProvinsiID = s.ProvinsiID,
                       Provinsi = w.Nama,
                       AsalSekolah = s.AsalSekolah,
                       KodeVoucher = s.Prefix,
                   };
        }

        private IQueryable<ReportHitungCepatDto> FilterHitungCepat(Expression<Func<ReportHitungCepatDto, bool>> where, string keyword, int memberID)
        {
            // A null expression means the caller's filter is skipped, and only the member and
            // Socratic conditions apply.
            var list = where == null ? AllHitungCepat(memberID) : AllHitungCepat(memberID).Where(where);
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword is matched as a substring of name, username, voucher prefix or
                // school; any one match keeps the row.
                list = list.Where(x => x.SiswaNama.Contains(keyword) || x.Username.Contains(keyword) || x.KodeVoucher.Contains(keyword) || x.AsalSekolah.Contains(keyword));
            }
            return list;
        }

        /// <summary>
        /// daftar pengerjaan ujian hitung cepat (Socratic) per siswa
        /// </summary>
        public List<ReportHitungCepatDto> GetReportHitungCepat(Expression<Func<ReportHitungCepatDto, bool>> where, string order, int skip, int pageSize, string keyword, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            // The unfiltered count and the filtered count are both returned, for a paged table's
            // totals.
            totalRecords = AllHitungCepat(memberID).Count();
            var list = FilterHitungCepat(where, keyword, memberID);
            totalRecordsFiltered = list.Count();
            if (!string.IsNullOrWhiteSpace(order))
            {
                // A Dynamic LINQ string such as "SiswaNama desc", parsed at run time, so a
                // property name that does not exist throws.
                list = list.OrderBy(order);
            }
            else
            {
                // Without an order, the newest attempt comes first.
                list = list.OrderByDescending(c => c.StartUjian);
            }
            // Paging runs after ordering, so a page is always a slice of the chosen order.
            return list.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// nilai hitung cepat per operasi (pelajaran) untuk setiap pengerjaan yang lolos filter, untuk export excel
        /// </summary>
        public List<GroupJadwalUjianNilaiHitungCepatDTO> GetAllDetailNilaiHitungCepat(Expression<Func<ReportHitungCepatDto, bool>> where, string keyword, int memberID, CurrentUser currentUser)
        {
            // Rows are sorted by student name, then by attempt Sequence, and the output keeps this
            // order.
            var absensis = FilterHitungCepat(where, keyword, memberID)
                .OrderBy(x => x.SiswaNama)
                .ThenBy(x => x.Sequence)
                .ToList();
            // Only these attempt ids are sent to the score query, which becomes an IN list in SQL.
            var ids = absensis.Select(x => x.JadwalUjianAbsensiID).ToList();

            var nilais = context.JadwalUjianNilais.Where(n => ids.Contains(n.JadwalUjianAbsensiID) && n.MemberID == memberID)
                .Select(n => new
                {
                    n.JadwalUjianAbsensiID,
                    n.PaketPelajaranID,
                    n.PaketPelajaran.Pelajaran.Nama,
                    n.PaketPelajaran.JumlahSoal,
                    n.Benar,
                    n.Salah,
                    n.Kosong,
                    n.Durasi,
                })
                .ToList();

            return absensis.Select(a => new GroupJadwalUjianNilaiHitungCepatDTO
            {
                SiswaID = a.SiswaID,
                NamaSiswa = a.SiswaNama,
                Sequence = a.Sequence,
                Detail = nilais.Where(n => n.JadwalUjianAbsensiID == a.JadwalUjianAbsensiID)
                    .GroupBy(n => new { n.PaketPelajaranID, n.Nama, n.JumlahSoal })
                    .Select(g =>
                    {
                        // The question count comes from the group key, so it is the subject's
                        // count, not a sum over rows.
                        var jumlahSoal = g.Key.JumlahSoal ?? 0;
                        var totalBenar = g.Sum(x => x.Benar) ?? 0;
                        var totalDurasi = g.Sum(x => x.Durasi) ?? 0;
                        // Worked example with Durasi 120, 40 correct and 50 questions:
                        // PersentaseBenar is 80 and not rounded, and Skor is 120/40 = 3.
                        // OperationsPerMinute is 40/(120/60) = 20, with the division by 60 turning
                        // Durasi into minutes. Zero correct gives Skor 0, and zero Durasi gives
                        // OperationsPerMinute 0.
                        return new JadwalUjianNilaiHitungCepatDTO
                        {
                            JadwalUjianAbsensiID = a.JadwalUjianAbsensiID,
                            Sequence = a.Sequence,
                            Nama = g.Key.Nama,
                            TotalSoal = jumlahSoal,
                            TotalBenar = totalBenar,
                            TotalSalah = g.Sum(x => x.Salah) ?? 0,
                            TotalKosong = g.Sum(x => x.Kosong) ?? 0,
                            PersentaseBenar = totalBenar > 0 && jumlahSoal > 0 ? ((double)totalBenar / (double)jumlahSoal) * 100 : 0,
                            Skor = totalBenar > 0 ? Math.Round(totalDurasi / totalBenar, 2) : 0,
                            OperationsPerMinute = totalDurasi > 0 ? Math.Round(totalBenar / (totalDurasi / 60), 2) : 0,
                            TotalDurasi = totalDurasi,
                        };
                    })
                    .ToList(),
            }).ToList();
        }

        #endregion
    }
}
