/*
 * Soal shape held in PaketPelajaranDTO.DataSoal, with choices, a Skor, nullable Jawaban and
 * JawabanBenar, and a LastModifiedDate. Unlike SoalDTO, it has no base class and no SkorPilihan
 * fields.
 */
using System;

namespace TELVILIO.Manager.Models
{
    public class SoalUjianDTO
    {
        public int SoalID { get; set; }
        public string Bab { get; set; }
        /// <summary>
        /// Skor is a non-nullable double and reads 0.0 when unset.
        /// </summary>
        public double Skor { get; set; }
        public string Pertanyaan { get; set; }
        public string Pembahasan { get; set; }
        public string UrlFile { get; set; }
        public string UrlVideo { get; set; }
        public string UrlPDF { get; set; }
        public string Pilihan1 { get; set; }
        public string Pilihan2 { get; set; }
        public string Pilihan3 { get; set; }
        public string Pilihan4 { get; set; }
        public string Pilihan5 { get; set; }
        public string Pilihan6 { get; set; }
        public string Pilihan7 { get; set; }
        public string Pilihan8 { get; set; }
        public string Pilihan9 { get; set; }
        /// <summary>
        /// Jawaban and JawabanBenar are separate nullable ints, so a null Jawaban can be told apart
        /// from any chosen option.
        /// </summary>
        public int? Jawaban { get; set; }
        public int? JawabanBenar { get; set; }
        public string JawabanEsai { get; set; }
        public int? Jenis { get; set; }
        public string LabelBenar { get; set; }
        public string LabelSalah { get; set; }
        public string FileAudio { get; set; }

        public int? PaketPelajaranID { get; set; }
        public string Keterangan { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LabelPernyataan { get; set; }
    }
}
