/*
 * Entity for the JadwalLiburs set that stores a required Tanggal with a Keterangan. Unlike most
 * classes here, its MemberID is non-nullable and its key is a long.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class JadwalLibur
    {
        public long JadwalLiburID { get; set; }
        public System.DateTime Tanggal { get; set; }
        public string Keterangan { get; set; }
        public int MemberID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
    }
}
