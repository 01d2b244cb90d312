/*
 * Shapes for score reports: a per-subject question count, one answer's detail, a named score with
 * NilaiSummaryDTO items, an average per PaketPelajaranID, and a chapter tied to a wrong answer.
 */
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class NilaiPelajaranDto
    {
        public int? PaketPelajaranID { get; set; }
        public string Pelajaran { get; set; }
        public string Kode { get; set; }
        public int Count { get; set; }
    }
    public class NilaiDetailDto
    {
        public int KantongID { get; set; }
        public int? SiswaID { get; set; }
        public int? PaketPelajaranID { get; set; }
        public string Pelajaran { get; set; }
        public int SoalID { get; set; }
        public int? Jawaban { get; set; }
        /// <summary>
        /// JawabanAbjad holds the answer as text alongside the numeric Jawaban. Both are set
        /// separately.
        /// </summary>
        public string JawabanAbjad { get; set; }
        public int? UserId { get; set; }
        public int? Jenis { get; set; }
        public string JawabanEsai { get; set; }
    }
    public class NilaiDetailGroupDto
    {
        public string Nama { get; set; }
        public double Nilai { get; set; }
        /// <summary>
        /// Items has no initializer and is null until assigned.
        /// </summary>
        public List<NilaiSummaryDTO> Items { get; set; }
    }
    public class AvgNilaiCabangDto
    {
        public int PaketPelajaranID { get; set; }
        public double Rerata { get; set; }
    }
    public class KantongSalahDto
    {
        public int PaketPelajaranID { get; set; }
        public string Bab { get; set; }
    }
}
