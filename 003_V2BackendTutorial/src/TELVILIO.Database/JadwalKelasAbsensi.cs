/*
 * Entity for the JadwalKelasAbsensis set that holds one Siswa's entry for one JadwalKela. Both
 * JadwalKelasID and SiswaID are required and have matching navigation properties. Absen, Sikap and
 * Saran are free strings, and PostTest is an optional int.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class JadwalKelasAbsensi
    {
        public int JadwalKelasAbsensiID { get; set; }
        public int JadwalKelasID { get; set; }
        public int SiswaID { get; set; }
        public string Absen { get; set; }
        public string Sikap { get; set; }
        public Nullable<int> PostTest { get; set; }
        public string Saran { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual JadwalKela JadwalKela { get; set; }
        public virtual Siswa Siswa { get; set; }
    }
}
