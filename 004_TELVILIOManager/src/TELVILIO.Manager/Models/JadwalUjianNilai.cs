/*
 * Holds per-subject ujian scores, a ranking row, the HitungCepat score shape, and a grouping that
 * nests HitungCepat rows under one SiswaID. The first two inherit the audit fields from BaseDTO,
 * so their member and user ids stay out of JSON. The HitungCepat shapes carry no audit fields.
 */
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    #region DTO
    public class JadwalUjianNilaiDTO : BaseDTO
    {
        public int JadwalUjianNilaiID { get; set; }
        public int JadwalUjianAbsensiID { get; set; }
        public int PaketPelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        public int? Benar { get; set; }
        public int? Salah { get; set; }
        /// <summary>
        /// Skor and Passing are double here, while the HitungCepat shape keeps Skor as decimal, so
        /// moving a score between them needs an explicit conversion.
        /// </summary>
        public double? Skor { get; set; }
        public double? Passing { get; set; }
        public int? Hasil { get; set; }
        public int? SiswaID { get; set; }
        public int? Sequence { get; set; }
        public int? Kosong { get; set; }
        public double? PersentaseBenar { get; set; }
        public decimal? Durasi { get; set; }
    }

    public class JadwalUjianNilaiRankingDTO : BaseDTO
    {
        public int JadwalUjianAbsensiID { get; set; }
        public int Ranking { get; set; }
        public double? Skor { get; set; }

    }

    public class JadwalUjianNilaiHitungCepatDTO
    {
        public int JadwalUjianAbsensiID { get; set; }
        public string Nama { get; set; }
        public int TotalSoal { get; set; }
        public int TotalBenar { get; set; }
        public int TotalSalah { get; set; }
        public int TotalKosong { get; set; }
        public double PersentaseBenar { get; set; }
        public decimal? TotalDurasi { get; set; }
        public decimal? AvgDurasi { get; set; }
        public decimal? Skor { get; set; }
        public decimal? OperationsPerMinute { get; set; }
        public int? Sequence{ get; set; }
    }
    #endregion

    #region View
    public class GroupJadwalUjianNilaiHitungCepatDTO
    {
        public int SiswaID { get; set; }
        public string NamaSiswa { get; set; }
        public int? Sequence { get; set; }
        /// <summary>
        /// Detail holds the HitungCepat rows, and nothing here checks that those rows share this
        /// SiswaID or Sequence.
        /// </summary>
        public List<JadwalUjianNilaiHitungCepatDTO> Detail { get; set; }
    }
    #endregion
}
