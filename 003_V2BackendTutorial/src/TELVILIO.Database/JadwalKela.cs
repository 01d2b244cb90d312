/*
 * Entity for the JadwalKelas set. Unlike JadwalDiskusi, every link id here (CabangID, KelasSesiID,
 * PelajaranID, PengajarID) is nullable, so a row can exist with any of its Cabang, KelasSesi,
 * Pelajaran or Pengajar references empty. It owns a collection of JadwalKelasAbsensi rows, each of
 * which names one Siswa.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class JadwalKela
    {
        /// <summary>
        /// JadwalKelasAbsensis starts as an empty HashSet, so JadwalKelasAbsensi rows can be
        /// attached before the first save.
        /// </summary>
        public JadwalKela()
        {
            this.JadwalKelasAbsensis = new HashSet<JadwalKelasAbsensi>();
        }
    
        public int JadwalKelasID { get; set; }
        public Nullable<int> CabangID { get; set; }
        public Nullable<int> KelasSesiID { get; set; }
        public Nullable<int> PelajaranID { get; set; }
        public Nullable<int> PengajarID { get; set; }
        public Nullable<int> Durasi { get; set; }
        public Nullable<System.DateTime> Tanggal { get; set; }
        /// <summary>
        /// Ref, MetodeID and SilabusID are plain nullable ints with no navigation property, so any
        /// lookup they imply is done by id outside this class.
        /// </summary>
        public Nullable<int> Ref { get; set; }
        public Nullable<System.DateTime> RevisiTanggal { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> MetodeID { get; set; }
        public Nullable<int> SilabusID { get; set; }
        public string Catatan { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual Cabang Cabang { get; set; }
        public virtual KelasSesi KelasSesi { get; set; }
        public virtual Pelajaran Pelajaran { get; set; }
        public virtual ICollection<JadwalKelasAbsensi> JadwalKelasAbsensis { get; set; }
        public virtual Pengajar Pengajar { get; set; }
    }
}
