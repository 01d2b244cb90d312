/*
 * Entity for the JadwalUjianAbsensis set that records one Siswa's sitting of a JadwalUjian.
 * StartUjian is required, EndUjian is nullable, and the row owns the JadwalUjianNilai rows for
 * that sitting. JadwalUjianID is required and SiswaID is not, and only the JadwalUjian side has a
 * navigation property.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class JadwalUjianAbsensi
    {
        /// <summary>
        /// JadwalUjianNilais starts as an empty HashSet, so JadwalUjianNilai rows can be added to a
        /// new sitting before saving.
        /// </summary>
        public JadwalUjianAbsensi()
        {
            this.JadwalUjianNilais = new HashSet<JadwalUjianNilai>();
        }
    
        public int JadwalUjianAbsensiID { get; set; }
        public int JadwalUjianID { get; set; }
        public Nullable<int> SiswaID { get; set; }
        public Nullable<int> StatusID { get; set; }
        public System.DateTime StartUjian { get; set; }
        public Nullable<System.DateTime> EndUjian { get; set; }
        public Nullable<int> LamaPengerjaan { get; set; }
        public Nullable<int> PelajaranKe { get; set; }
        public Nullable<System.DateTime> PelajaranKeStart { get; set; }
        /// <summary>
        /// Skor, RankingPaket and RankingJadwal are stored nullable values, and this class does not
        /// compute them from JadwalUjianNilais.
        /// </summary>
        public Nullable<int> Skor { get; set; }
        public Nullable<int> RankingPaket { get; set; }
        public Nullable<int> RankingJadwal { get; set; }
        public Nullable<int> Retry { get; set; }
        public Nullable<int> Sequence { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> Tipe { get; set; }
        /// <summary>
        /// IsFraud and TotalFraud are two separate columns, and no rule in this class links one to
        /// the other.
        /// </summary>
        public Nullable<bool> IsFraud { get; set; }
        public Nullable<int> TotalFraud { get; set; }
        public Nullable<int> PilihanPelajaran1 { get; set; }
        public Nullable<int> PilihanPelajaran2 { get; set; }
        public virtual ICollection<JadwalUjianNilai> JadwalUjianNilais { get; set; }
        public virtual JadwalUjian JadwalUjian { get; set; }
    }
}
