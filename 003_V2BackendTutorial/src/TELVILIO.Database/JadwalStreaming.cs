/*
 * Entity for the JadwalStreamings set that ties an entry to one Kela and one KelasSesi through the
 * required KelasID and KelasSesiID. Its start and end dates are both nullable, and Judul, Materi
 * and Link are plain strings.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class JadwalStreaming
    {
        public int JadwalStreamingID { get; set; }
        public int Tipe { get; set; }
        public int KelasID { get; set; }
        public int KelasSesiID { get; set; }
        public Nullable<System.DateTime> TanggalMulai { get; set; }
        public Nullable<System.DateTime> TanggalSelesai { get; set; }
        public string Judul { get; set; }
        public string Materi { get; set; }
        public string Link { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        /// <summary>
        /// NeedAbsensi is a nullable bool, so readers have to choose how to treat null. Absensi and
        /// AbsensiToken both carry a nullable JadwalStreamingID that can refer to this row.
        /// </summary>
        public Nullable<bool> NeedAbsensi { get; set; }
        public virtual Kela Kela { get; set; }
        public virtual KelasSesi KelasSesi { get; set; }
    }
}
