/*
 * Entity for the JadwalUjianNilais set that holds one PaketPelajaran's figures within one
 * JadwalUjianAbsensi. Both ids are required, and each has its own navigation property.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class JadwalUjianNilai
    {
        public int JadwalUjianNilaiID { get; set; }
        public int JadwalUjianAbsensiID { get; set; }
        public int PaketPelajaranID { get; set; }
        /// <summary>
        /// Benar, Salah and Kosong are separate nullable counts. Nothing here derives Skor, Passing
        /// or Hasil from them, so writers set each one themselves.
        /// </summary>
        public Nullable<int> Benar { get; set; }
        public Nullable<int> Salah { get; set; }
        public Nullable<double> Skor { get; set; }
        public Nullable<double> Passing { get; set; }
        public Nullable<int> Hasil { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> Kosong { get; set; }
        public Nullable<decimal> Durasi { get; set; }
        public virtual PaketPelajaran PaketPelajaran { get; set; }
        public virtual JadwalUjianAbsensi JadwalUjianAbsensi { get; set; }
    }
}
