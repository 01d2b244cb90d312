/*
 * Holds one PengajarPelajaran record, a join row pairing one Pengajar with one Pelajaran through
 * required PengajarID and PelajaranID and virtual navigation properties to both. It is the item
 * type of Pengajar.PengajarPelajarans and Pelajaran.PengajarPelajarans.
 */
using System;

namespace TELVILIO.Database
{
    public partial class PengajarPelajaran
    {
        public int PengajarPelajaranID { get; set; }
        public int PengajarID { get; set; }
        public int PelajaranID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual Pelajaran Pelajaran { get; set; }
        public virtual Pengajar Pengajar { get; set; }
    }
}
