/*
 * Stand-alone entity for the JadwalPembinaans set with no navigation properties. SiswaID is a
 * plain nullable int, so any Siswa lookup is made by id. Approve is a nullable bool with three
 * states: true, false, or null when never set.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class JadwalPembinaan
    {
        public int JadwalPembinaanID { get; set; }
        public Nullable<int> SiswaID { get; set; }
        public string Judul { get; set; }
        public Nullable<System.DateTime> Tanggal { get; set; }
        public string Keterangan { get; set; }
        public Nullable<bool> Approve { get; set; }
        public Nullable<System.DateTime> TanggalSelesai { get; set; }
        public string Tema { get; set; }
        public string Tipe { get; set; }
        public string Lampiran { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
    }
}
