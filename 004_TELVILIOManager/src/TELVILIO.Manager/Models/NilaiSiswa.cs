/*
 * Holds the score results for one ujian absensi. NilaiSiswaDTO is the top record and nests
 * per-subject summaries, passing-grade comparisons, answer and subject details, groups and one
 * summary. NilaiSummaryDetailDto extends the per-subject summary with a pass flag and an int
 * passing grade. NilaiDetailPassingDto compares a score with one passing grade. No property is
 * computed, so totals, averages, percentages and gaps must be filled in by whatever builds these
 * objects.
 */
using TELVILIO.Common.Extension;
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    #region DTO
    public class NilaiSiswaDTO
    {
        public int JadwalUjianAbsensiID { get; set; }
        public int PaketPelajaranID { get; set; }
        public int? SiswaID { get; set; }
        public string Username { get; set; }
        public string Nama { get; set; }
        public string NamaPelajaran { get; set; }
        public string KodePelajaran { get; set; }

        /// <summary>
        /// Benar, Salah and Kosong are non-nullable, so an unset count reads as 0 and cannot be
        /// told apart from a real zero.
        /// </summary>
        public int Benar { get; set; }
        public int Salah { get; set; }
        public int Kosong { get; set; }
        public double Nilai { get; set; }
        public double TotalNilai { get; set; }
        public double Ratarata { get; set; }
        public List<NilaiSummaryDTO> Details { get; set; }
        public List<NilaiDetailPassingDto> DetailPassing { get; set; }
        public List<NilaiDetailDto> DetailJawaban { get; set; }
        public List<NilaiPelajaranDto> DetailPelajaran { get; set; }
        public int? UserID { get; set; }
        /// <summary>
        /// Passing and Lulus are nullable, so null marks an absent value rather than false or 0.
        /// </summary>
        public double? Passing { get; set; }
        public bool? Lulus { get; set; }
        public string NamaPaket { get; set; }
        public DateTime? TanggalUjian { get; set; }
        public string Cabang { get; set; }
        public List<NilaiDetailGroupDto> DetailGroup { get; set; }

        /// <summary>
        /// Summary is typed as NilaiSummaryDetailDto, so it carries Lulus and PassingGrade on top
        /// of the per-subject fields.
        /// </summary>
        public NilaiSummaryDetailDto Summary { get; set; }
        public int JumlahSoal { get; set; }
        public double? PersentaseBenar { get; set; }
        public int? PilihanPelajaran1 { get; set; }
        public int? PilihanPelajaran2 { get; set; }
    }
    public class NilaiSummaryDTO
    {
        public int JadwalUjianAbsensiID { get; set; }
        public int JadwalUjianNilaiID { get; set; }
        public int PaketPelajaranID { get; set; }
        public string Pelajaran { get; set; }
        public string KodePelajaran { get; set; }

        public int Benar { get; set; }
        public int Salah { get; set; }
        public int Kosong { get; set; }
        public double Nilai { get; set; }
        public double Nilai2 { get; set; }
        public double? Passing { get; set; }
        public int JumlahSoal { get; set; }
        public int Sequence { get; set; }

        public double PersentaseBenar { get; set; }
        public double PersentaseSalah { get; set; }
        public double PersentaseKosong { get; set; }
        public List<string> BabSalah { get; set; }

        public double? RerataAngkatan { get; set; }
        public double? NilaiQ3 { get; set; }
        public double? LmtmptTahunLalu { get; set; }
    }
    public class NilaiSummaryDetailDto: NilaiSummaryDTO
    {
        public bool? Lulus { get; set; }
        /// <summary>
        /// PassingGrade is int? while the inherited Passing is double?, so copying one into the
        /// other needs a cast and drops any fraction.
        /// </summary>
        public int? PassingGrade { get; set; }
    }
    public class NilaiDetailPassingDto
    {
        public int PassingDetailID { get; set; }
        public string NamaUniversitas { get; set; }
        public string Jurusan { get; set; }
        public double PassingGrade { get; set; }
        public bool? Lulus { get; set; }
        public int? Jenis { get; set; }
        //selisih nilai siswa dengan passing grade
        public double? Gap { get; set; }
        //selisih benar siswa dengan jumlah soal passing grade
        public double? GapSoal { get; set; }
    }
    #endregion
}
