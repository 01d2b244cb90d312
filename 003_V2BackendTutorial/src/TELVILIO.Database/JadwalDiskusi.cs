/*
 * Entity for the JadwalDiskusis set that joins one Cabang, Siswa, Pengajar and Pelajaran through
 * four non-nullable ids, each paired with a virtual navigation property. TanggalMulai is required,
 * while TanggalSelesai may be null, so a row can have a start without an end.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class JadwalDiskusi
    {
        public int JadwalDiskusiID { get; set; }
        public int CabangID { get; set; }
        public int SiswaID { get; set; }
        public int PengajarID { get; set; }
        public int PelajaranID { get; set; }
        public string Tema { get; set; }
        public System.DateTime TanggalMulai { get; set; }
        public Nullable<System.DateTime> TanggalSelesai { get; set; }
        public Nullable<int> StatusID { get; set; }
        public string Keterangan { get; set; }
        /// <summary>
        /// RatingPengajar, StatusID and Jenis are nullable ints, and this class does not check
        /// their values against any range.
        /// </summary>
        public Nullable<int> RatingPengajar { get; set; }
        public Nullable<int> Jenis { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual Cabang Cabang { get; set; }
        public virtual Pelajaran Pelajaran { get; set; }
        public virtual Pengajar Pengajar { get; set; }
        public virtual Siswa Siswa { get; set; }
    }
}
