/*
 * Soal row: the question text, Pembahasan, media URLs and an audio file, up to nine Pilihan texts
 * each with an optional score, an int Jawaban and an essay answer. It also holds SkorBenar,
 * SkorSalah and SkorKosong, three labels, audit fields and MemberID, and links to one
 * PaketPelajaran and many Kantongs.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class Soal
    {
        /// <summary>
        /// Kantongs starts as an empty set, so a new Soal never has a null collection.
        /// </summary>
        public Soal()
        {
            this.Kantongs = new HashSet<Kantong>();
        }
    
        public int SoalID { get; set; }
        public Nullable<int> PaketPelajaranID { get; set; }
        public Nullable<int> Jenis { get; set; }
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
        /// Jawaban is non-nullable, so it is 0 until set, while the essay answer and every score
        /// may stay null.
        /// </summary>
        public int Jawaban { get; set; }
        public string JawabanEsai { get; set; }
        public Nullable<double> Skor { get; set; }
        public Nullable<double> SkorPilihan1 { get; set; }
        public Nullable<double> SkorPilihan2 { get; set; }
        public Nullable<double> SkorPilihan3 { get; set; }
        public Nullable<double> SkorPilihan4 { get; set; }
        public Nullable<double> SkorPilihan5 { get; set; }
        public Nullable<double> SkorPilihan6 { get; set; }
        public Nullable<double> SkorPilihan7 { get; set; }
        public Nullable<double> SkorPilihan8 { get; set; }
        public Nullable<double> SkorPilihan9 { get; set; }
        public Nullable<double> SkorBenar { get; set; }
        public Nullable<double> SkorSalah { get; set; }
        public Nullable<double> SkorKosong { get; set; }
        public string LabelBenar { get; set; }
        public string LabelSalah { get; set; }
        public string LabelPernyataan { get; set; }
        public string FileAudio { get; set; }
        public string Keterangan { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        /// <summary>
        /// Virtual navigation properties hold the related Kantong rows and the owning
        /// PaketPelajaran, linked through PaketPelajaranID.
        /// </summary>
        public virtual ICollection<Kantong> Kantongs { get; set; }
        public virtual PaketPelajaran PaketPelajaran { get; set; }
    }
}
