/*
 * Entity for the Kantongs set that holds a row for one Soal under one JadwalUjian. Each row has a
 * required int Jawaban, a JawabanEsai string, nullable Nilai and Skor, and a Durasi, with
 * navigation properties to Soal and JadwalUjian.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class Kantong
    {
        public int KantongID { get; set; }
        public int JadwalUjianID { get; set; }
        public int SoalID { get; set; }
        public int Jawaban { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public int CreatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> Nilai { get; set; }
        public Nullable<double> Skor { get; set; }
        public string JawabanEsai { get; set; }
        /// <summary>
        /// This property is spelled JadwalUJianAbsensiID, with a capital J in the middle, and has
        /// no navigation property, so queries use that exact name and match ids by hand.
        /// </summary>
        public Nullable<int> JadwalUJianAbsensiID { get; set; }
        public Nullable<decimal> Durasi { get; set; }
        public virtual Soal Soal { get; set; }
        public virtual JadwalUjian JadwalUjian { get; set; }
    }
}
