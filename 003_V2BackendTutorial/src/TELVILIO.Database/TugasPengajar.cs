/*
 * TugasPengajar row: a required PengajarID, an optional PelajaranID and KelasSesiID, a Judul and
 * Keterangan, a Tanggal to TanggalSelesai pair, an optional StatusID, audit fields and MemberID.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class TugasPengajar
    {
        public int TugasPengajarID { get; set; }
        public int PengajarID { get; set; }
        public Nullable<int> PelajaranID { get; set; }
        public Nullable<int> KelasSesiID { get; set; }
        public string Judul { get; set; }
        public string Keterangan { get; set; }
        public Nullable<System.DateTime> Tanggal { get; set; }
        public Nullable<System.DateTime> TanggalSelesai { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
    }
}
