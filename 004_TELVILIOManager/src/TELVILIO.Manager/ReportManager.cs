/*
 * Builds report data for one member: it filters, sorts and pages the exam schedules, turns stored
 * answers into letter codes, and matches each student's chosen study programmes against the
 * member's passing-grade records. Schedule queries go through a new JadwalUjianManager on each All
 * call. Passing and student queries share the TELVILIOEntities context created in the constructor.
 * GetSiswaWithPassing loads the students and the passing details once, then looks up each
 * student's choices in memory.
 */
using System;
using TELVILIO.Database;
using TELVILIO.Manager.Enum;
using TELVILIO.Manager.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic;

namespace TELVILIO.Manager
{
    public partial class ReportManager
    {
        private readonly TELVILIOEntities context;
        private readonly SiswaManager siswaManager;

        public ReportManager()
        {
            context = new TELVILIOEntities();
            siswaManager = new SiswaManager();
        }

        public IQueryable<JadwalUjianDTO> All(int memberID)
        {
            // Each call builds a new manager and query, so GetByKeyword composes three separate
            // queries from it.
            return new JadwalUjianManager().All(memberID);
        }

        public JadwalUjianDTO GetById(long id, int memberID)
        {
            // Returns null when no schedule with this id is visible to the member.
            return All(memberID)
                .Where(c => c.JadwalUjianID == id)
                .FirstOrDefault();
        }

        public List<JadwalUjianDTO> GetByKeyword(System.Linq.Expressions.Expression<Func<JadwalUjianDTO, bool>> where, string order, int skip, int pageSize, int memberID, out int totalRecords, out int totalRecordsFiltered)
        {
            // totalRecords counts every schedule of the member; totalRecordsFiltered counts after
            // the optional filter. Both counts run before ordering and paging.
            totalRecords = All(memberID).Count();
            var list = where == null ? All(memberID) : All(memberID).Where(where);
            totalRecordsFiltered = list.Count();
            if (!string.IsNullOrWhiteSpace(order))
            {
                // The order string is parsed at run time by System.Linq.Dynamic, for example a
                // property name with optional "desc". A property name that does not exist throws.
                list = list.OrderBy(order);
            }
            else
            {
                // With no order given, the newest schedules come first. LINQ to Entities needs an
                // ordering before Skip.
                list = list.OrderByDescending(c => c.CreatedDate);
            }
            return list.Skip(skip).Take(pageSize).ToList();
        }

        /// <summary>
        /// Turns a stored answer into display text by question type; a type not handled by the
        /// switch gives an empty string.
        /// </summary>
        private string GetJawabanAbjad(NilaiDetailDto nilai)
        {
            var result = string.Empty;
            var alphabets = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" };
            switch ((JenisSoalEnum)nilai.Jenis)
            {
                case JenisSoalEnum.PilihanGanda:
                    // Jawaban is a 1-based option number, so 3 picks alphabets[2], which is "C";
                    // null or 0 leaves the result empty.
                    if (nilai.Jawaban.HasValue && nilai.Jawaban != 0)
                        result = alphabets[nilai.Jawaban.GetValueOrDefault(1) - 1]?.ToString();
                    break;
                case JenisSoalEnum.EsaiKhususAngka:
                    result = nilai.JawabanEsai;
                    break;
                case JenisSoalEnum.EsaiUmum:
                    result = nilai.JawabanEsai;
                    break;
                case JenisSoalEnum.PGComplex:
                    var listPGABjad = new List<string>();
                    if (!string.IsNullOrEmpty(nilai.JawabanEsai))
                    {
                        // JawabanEsai holds one entry per option, in option order. The position
                        // picks the letter and a positive value marks it selected, so "1,0,1"
                        // gives "A,C".
                        var pgs = nilai.JawabanEsai.Split(',');
                        var index = 0;
                        foreach (var pg in pgs)
                        {
                            var angka = 1;
                            // TryParse sets angka to 0 when parsing fails, so an unreadable entry
                            // counts as not selected even though angka starts at 1.
                            int.TryParse(pg, out angka);
                            if (angka > 0)
                            {
                                var abjad = alphabets[index]?.ToString();
                                listPGABjad.Add(abjad);
                            }
                            index++;
                        }
                        result = string.Join(",", listPGABjad);
                    }
                    break;
                case JenisSoalEnum.JawabanGanda:
                    var listIsian = new List<string>();
                    if (!string.IsNullOrEmpty(nilai.JawabanEsai))
                    {
                        // Each entry "0", "1" or "2" becomes "K", "B" or "S" and any other entry
                        // is dropped, so "2,0,x" gives "S,K".
                        var isians = nilai.JawabanEsai.Split(',');
                        foreach (var item in isians)
                        {
                            if (item.Equals("0"))
                                listIsian.Add("K");
                            else if (item.Equals("1"))
                                listIsian.Add("B");
                            else if (item.Equals("2"))
                                listIsian.Add("S");
                        }
                        result = string.Join(",", listIsian);
                    }
                    break;
            }
            return result;
        }

        private NilaiDetailPassingDto GetPassing(List<PassingDetailDTO> dataPassing, int? passingDetailID, double rataRata)
        {
            // Lulus is true when the passing grade does not exceed the average: a grade of 70 with
            // an average of 70 passes. Returns null when no detail matches.
            return dataPassing.Where(q => q.PassingDetailID == passingDetailID).Select(q => new NilaiDetailPassingDto
            {
                PassingDetailID = q.PassingDetailID,
                NamaUniversitas = q.NamaUniversitas,
                Jurusan = q.Jurusan,
                PassingGrade = q.PassingGrade,
                Lulus = !(q.PassingGrade > rataRata),
            })
              .FirstOrDefault();
        }

        private PassingDetailDTO GetPassing(List<PassingDetailDTO> dataPassing, int? passingDetailID)
        {
            // Same lookup as the overload above, but returns the stored detail without a pass/fail
            // result.
            return dataPassing.Where(q => q.PassingDetailID == passingDetailID)
              .FirstOrDefault();
        }

        public List<PassingDetailDTO> GetAllPassing(int memberID)
        {
            // Joins each detail to its parent Passing to get the university name, keeping only the
            // member's records. ToList runs the query once, so later lookups work in memory.
            var query = context.PassingDetails.Join(context.Passings, pd => pd.PassingID, ps => ps.PassingID, (pd, ps) => new { pd, ps })
              .Where(q => q.ps.MemberID == memberID)
              .Select(q => new PassingDetailDTO
              {
                  NamaUniversitas = q.ps.NamaUniversitas,
                  Jurusan = q.pd.Jurusan,
                  PassingGrade = q.pd.PassingGrade,
                  PassingDetailID = q.pd.PassingDetailID,
                  PassingID = q.ps.PassingID,
              })
              .ToList();
            return query;
        }

        private List<Siswa> GetAllSiswa(int memberID)
        {
            return context.Siswas.Where(q => q.MemberID == memberID).ToList();
        }

        public List<SiswaWithPassingDTO> GetSiswaWithPassing(int memberID, int siswaID = 0)
        {
            // All of the member's students are loaded first; a siswaID of 0 or less keeps them
            // all.
            var siswa = GetAllSiswa(memberID);
            if (siswaID > 0)
            {
                siswa = siswa.Where(q => q.SiswaID == siswaID).ToList();
            }

            var passings = GetAllPassing(memberID);
            List<SiswaWithPassingDTO> data = new List<SiswaWithPassingDTO>();
            foreach (var sw in siswa)
            {
                var passingLists = new List<NilaiDetailPassingDto>();
                // The Smptn/Sbmptn slot must have a value before its Jurusan id is looked up. The
                // average passed is 0, so Lulus is true only where the passing grade is 0 or less.
                // Choices are added three Smptn first, then three Sbmptn. A choice with no
                // matching detail is skipped.
                if (sw.Smptn1.HasValue)
                {
                    var passing = GetPassing(passings, sw.SmptnJurusan1, 0);
                    if (passing != null)
                    {
                        passingLists.Add(passing);
                    }
                }
                if (sw.Smptn2.HasValue)
                {
                    var passing = GetPassing(passings, sw.SmptnJurusan2, 0);
                    if (passing != null)
                    {
                        passingLists.Add(passing);
                    }
                }
                if (sw.Smptn3.HasValue)
                {
                    var passing = GetPassing(passings, sw.SmptnJurusan3, 0);
                    if (passing != null)
                    {
                        passingLists.Add(passing);
                    }
                }
                if (sw.Sbmptn1.HasValue)
                {
                    var passing = GetPassing(passings, sw.SbmptnJurusan1, 0);
                    if (passing != null)
                    {
                        passingLists.Add(passing);
                    }
                }
                if (sw.Sbmptn2.HasValue)
                {
                    var passing = GetPassing(passings, sw.SbmptnJurusan2, 0);
                    if (passing != null)
                    {
                        passingLists.Add(passing);
                    }
                }
                if (sw.Sbmptn3.HasValue)
                {
                    var passing = GetPassing(passings, sw.SbmptnJurusan3, 0);
                    if (passing != null)
                    {
                        passingLists.Add(passing);
                    }
                }
                // A student with no matched choices is still listed, with an empty Passing list.
                data.Add(new SiswaWithPassingDTO
                {
                    SiswaID = sw.SiswaID,
                    Nama = sw.Nama,
                    Passing = passingLists
                });
            }
            return data;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
