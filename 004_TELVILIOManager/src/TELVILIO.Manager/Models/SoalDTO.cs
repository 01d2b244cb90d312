/*
 * Editable Soal record holding the question text and nine Pilihan slots, each paired with a
 * nullable SkorPilihan value. It also carries the Jawaban index, the SkorBenar, SkorSalah and
 * SkorKosong values, and essay and label fields.
 */
namespace TELVILIO.Manager.Models
{
    public class SoalDTO : BaseDTO
    {
        public int SoalID { get; set; }
        public int? PaketPelajaranID { get; set; }
        public int? Jenis { get; set; }
        public string Bab { get; set; }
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
        /// Non-nullable here, so an unset Jawaban reads 0; SoalUjianDTO instead uses int? for
        /// Jawaban.
        /// </summary>
        public int Jawaban { get; set; }
        /// <summary>
        /// SkorPilihan1 through 9 line up with Pilihan1 through 9 by number, and a null score stays
        /// distinct from 0.
        /// </summary>
        public double? SkorPilihan1 { get; set; }
        public double? SkorPilihan2 { get; set; }
        public double? SkorPilihan3 { get; set; }
        public double? SkorPilihan4 { get; set; }
        public double? SkorPilihan5 { get; set; }
        public double? SkorPilihan6 { get; set; }
        public double? SkorPilihan7 { get; set; }
        public double? SkorPilihan8 { get; set; }
        public double? SkorPilihan9 { get; set; }
        public double? SkorBenar { get; set; }
        public double? SkorSalah { get; set; }
        public double? SkorKosong { get; set; }

        public string JawabanEsai { get; set; }
        public string LabelBenar { get; set; }
        public string LabelSalah{ get; set; }
        public string FileAudio { get; set; }
        /// <summary>
        /// PaketID is a plain int, while PaketPelajaranID above is nullable.
        /// </summary>
        public int PaketID { get; set; }
        /// <summary>
        /// The same nullable code that PaketPelajaranDTO turns into TipeSkorNama.
        /// </summary>
        public int? TipeSkor { get; set; }
        public string Keterangan { get; set; }
        public string LabelPernyataan { get; set; }
    }


}
