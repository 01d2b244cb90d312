/*
 * Computes score reports for one student's sitting of an exam schedule and also holds
 * passing-grade lookups, elective filtering and the save and dispose members. Both report methods
 * pick the same attendance record: the highest JadwalUjianAbsensiID for the member, schedule and
 * student, or the one requested. They then sum that record's JadwalUjianNilais rows, either
 * overall or per PaketPelajaran. GetPassingList calls GetPassingDetail for each of the student's
 * two selections. Save and SaveAsync commit whatever the shared context is tracking.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using TELVILIO.Common;
using TELVILIO.Common.Models;
using TELVILIO.Common.Const;
using TELVILIO.Database;
using TELVILIO.Manager.Models;
using TELVILIO.Mongo;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Dynamic;

namespace TELVILIO.Manager
{
    public partial class UjianManager
    {
        /// <summary>
        /// Returns an empty DTO with zero or default totals when no attendance record matches.
        /// </summary>
        public JadwalUjianNilaiHitungCepatDTO GetNilaiHitungCepat(ReportHitungCepatRequestDto request, CurrentUser currentUser)
        {
            // The per-minute rate divides duration by this value. It defaults to 60 and is
            // replaced only when the app setting exists and parses as an integer.
            var currentTime = 60;
            var jamKerja = context.AppSettings.FirstOrDefault(x => x.Kode == Constants.JamKerjaSocratic);

            if (jamKerja != null)
            {
                int i;
                var validParse = Int32.TryParse(jamKerja.Value, out i);

                if (validParse)
                    currentTime = i;
            }

            JadwalUjianNilaiHitungCepatDTO model = new JadwalUjianNilaiHitungCepatDTO();
            // A null JadwalUjianAbsensiID means take the latest sitting, since the query orders by
            // descending ID and takes the first.
            var absenTerakhir = context.JadwalUjianAbsensis.Where(x =>
                    x.MemberID == currentUser.MemberID &&
                    x.JadwalUjianID == request.JadwalUjianID &&
                    x.SiswaID == request.SiswaID &&
                    (request.JadwalUjianAbsensiID == null || x.JadwalUjianAbsensiID == request.JadwalUjianAbsensiID))
                .OrderByDescending(x => x.JadwalUjianAbsensiID).FirstOrDefault();
            if (absenTerakhir != null)
            {
                model.JadwalUjianAbsensiID = absenTerakhir.JadwalUjianAbsensiID;
                model.Sequence = absenTerakhir.Sequence;

                var nilai = context.JadwalUjianNilais
                        .Where(x => x.MemberID == currentUser.MemberID && x.JadwalUjianAbsensiID == absenTerakhir.JadwalUjianAbsensiID).ToList();
                // The question total comes from the packages that actually have score rows. A
                // package with no row adds nothing to TotalSoal.
                var ids = nilai.Select(x => x.PaketPelajaranID).ToList();

                model.TotalSoal = context.PaketPelajarans.Where(x => ids.Contains(x.PaketPelajaranID))
                    .Sum(x => x.JumlahSoal) ?? 0;
                model.TotalBenar = nilai.Sum(x => x.Benar) ?? 0;
                model.TotalSalah = nilai.Sum(x => x.Salah) ?? 0;
                model.TotalKosong = nilai.Sum(x => x.Kosong) ?? 0;
                // The guard leaves the percentage at its default when nothing is correct. For
                // example, 18 correct out of 20 questions gives 90.
                if (model.TotalBenar > 0)
                {
                    model.PersentaseBenar = (double)model.TotalBenar / model.TotalSoal * 100;
                }

                model.TotalDurasi = nilai.Sum(x => x.Durasi);
                if (model.TotalBenar > 0)
                {
                    // Skor is the total duration divided by the number of correct answers, so a
                    // lower value is faster.
                    model.Skor = model.TotalDurasi / model.TotalBenar;
                }
                if (model.TotalDurasi > 0)
                {
                    // This is the correct count divided by duration expressed in units of
                    // currentTime. For example, 18 correct in 120 with currentTime 60 gives 18 / 2
                    // = 9.
                    model.OperationsPerMinute = model.TotalBenar / (model.TotalDurasi / currentTime);
                }
            }

            return model;
        }

        /// <summary>
        /// Produces one row per package instead of one aggregate, using the same attendance
        /// selection as GetNilaiHitungCepat.
        /// </summary>
        public List<JadwalUjianNilaiHitungCepatDTO> GetDetailNilaiHitungCepat(ReportHitungCepatRequestDto request, CurrentUser currentUser)
        {
            List<JadwalUjianNilaiHitungCepatDTO> result = new List<JadwalUjianNilaiHitungCepatDTO>();

            var absenTerakhir = context.JadwalUjianAbsensis.Where(x =>
                    x.MemberID == currentUser.MemberID &&
                    x.JadwalUjianID == request.JadwalUjianID &&
                    x.SiswaID == request.SiswaID &&
                    (request.JadwalUjianAbsensiID == null || x.JadwalUjianAbsensiID == request.JadwalUjianAbsensiID))
                .OrderByDescending(x => x.JadwalUjianAbsensiID).FirstOrDefault();
            if (absenTerakhir != null)
            {
                var nilai = context.JadwalUjianNilais
                        .Where(x => x.MemberID == currentUser.MemberID && x.JadwalUjianAbsensiID == absenTerakhir.JadwalUjianAbsensiID).ToList();
                var ids = nilai.Select(x => x.PaketPelajaranID).ToList();

                var query = context.PaketPelajarans.Where(x => ids.Contains(x.PaketPelajaranID));

                // The projection is materialized so the loop below filters the in-memory score
                // rows without further queries.
                var pelajaranList = query
                    .Select(q => new
                    {
                        q.PaketPelajaranID,
                        q.Pelajaran.Nama,
                        q.JumlahSoal
                    }).ToList();

                foreach (var pelajaran in pelajaranList)
                {
                    var filteredNilai = nilai
                        .Where(x => x.PaketPelajaranID == pelajaran.PaketPelajaranID).ToList();

                    var jumlahSoal = pelajaran.JumlahSoal ?? 0;
                    var totalBenar = filteredNilai.Sum(x => x.Benar) ?? 0;
                    var totalSalah = filteredNilai.Sum(x => x.Salah) ?? 0;
                    var totalKosong = filteredNilai.Sum(x => x.Kosong) ?? 0;

                    var totalDurasi = filteredNilai.Sum(x => x.Durasi) ?? 0;

                    var model = new JadwalUjianNilaiHitungCepatDTO
                    {
                        JadwalUjianAbsensiID = absenTerakhir.JadwalUjianAbsensiID,
                        Sequence = absenTerakhir.Sequence,
                        Nama = pelajaran.Nama,
                        TotalSoal = jumlahSoal,
                        TotalBenar = totalBenar,
                        TotalSalah = totalSalah,
                        TotalKosong = totalKosong,
                        PersentaseBenar = totalBenar > 0 ? ((double)totalBenar / (double)jumlahSoal) * 100 : 0,
                        Skor = totalBenar > 0 ? Math.Round((totalDurasi / totalBenar), 2) : 0,
                        OperationsPerMinute = totalDurasi > 0 ? Math.Round(totalBenar / (totalDurasi / 60), 2) : 0,
                        TotalDurasi = totalDurasi,
                    };

                    result.Add(model);
                }
            }

            return result;
        }

        /// <summary>
        /// The two selections are independent. Either one is added only if both its flag and its
        /// jurusan ID are set and a passing detail is found. The list can therefore hold zero, one
        /// or two entries.
        /// </summary>
        private List<NilaiDetailPassingDto> GetPassingList(Siswa siswa, double ratarata)
        {
            List<NilaiDetailPassingDto> result = new List<NilaiDetailPassingDto>();
            if (siswa != null)
            {
                if (siswa.Smptn1.HasValue && siswa != null)
                {
                    if (siswa.SmptnJurusan1.HasValue)
                    {
                        var passing = GetPassingDetail(siswa.SmptnJurusan1, ratarata);
                        if (passing != null)
                        {
                            result.Add(passing);
                        }
                    }
                }
            }

            if (siswa != null)
            {
                if (siswa.Smptn2.HasValue && siswa != null)
                {
                    if (siswa.SmptnJurusan2.HasValue)
                    {
                        var passing = GetPassingDetail(siswa.SmptnJurusan2, ratarata);
                        if (passing != null)
                        {
                            result.Add(passing);
                        }
                    }
                }
            }

            return result;
        }

        private NilaiDetailPassingDto GetPassingDetail(int? jurusanId, double ratarata)
        {
            // PassingDetails is joined to Passings on PassingID to get the university name, then
            // filtered on PassingDetailID. The method returns null when nothing matches.
            return context.PassingDetails
                .Join(context.Passings, pd => pd.PassingID, ps => ps.PassingID, (pd, ps) => new { pd, ps })
                .Where(x => x.pd.PassingDetailID == jurusanId)
                .Select(x => new NilaiDetailPassingDto
                {
                    NamaUniversitas = x.ps.NamaUniversitas,
                    Jurusan = x.pd.Jurusan,
                    PassingGrade = x.pd.PassingGrade,
                    Lulus = x.pd.PassingGrade <= ratarata ? true : (bool?)null,
                }).FirstOrDefault();
        }

        /// <summary>
        /// Mutates the supplied UjianDTO in place and only for Socratic schedules. Other schedule
        /// types and unknown schedule IDs leave it unchanged.
        /// </summary>
        public void MapPembahasan(UjianDTO ujian, JadwalUjianAbsensiDTO absen, CurrentUser currentUser)
        {
            var jadwalUjian = context.JadwalUjians.FirstOrDefault(x => x.JadwalUjianID == absen.JadwalUjianID);
            if (jadwalUjian != null)
            {
                if (jadwalUjian.Jenis == (int)JadwalUjianTipe.Socratic)
                {
                    var ids = new List<int?>() { absen.PilihanPelajaran1, absen.PilihanPelajaran2 };
                    // Keeps every non-elective subject and only the elective packages the student
                    // chose. When both choices are null, only electives with a null package ID
                    // would survive.
                    ujian.UjianPelajaran.RemoveAll(q => q.Jenis == (int)Enum.PaketPelajaranJenisEnum.Pilihan && !ids.Contains(q.PaketPelajaranID));
                }
            }
        }

        public int Save()
        {
            // Returns the number of state entries written by SaveChanges. The report methods above
            // only read, so they leave nothing pending here.
            return context.SaveChanges();
        }

        public async Task<int> SaveAsync()
        {
            return await context.SaveChangesAsync();
        }

        public void Dispose()
        {
            // Only suppresses finalization of this instance. No other cleanup happens in this
            // method.
            GC.SuppressFinalize(this);
        }
    }
}
