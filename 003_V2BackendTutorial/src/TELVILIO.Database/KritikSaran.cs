/*
 * Holds one KritikSaran record keyed by KritikSaranID and tied to a single Siswa through the
 * required SiswaID and the virtual Siswa property.
 */
using System;

namespace TELVILIO.Database
{
    public partial class KritikSaran
    {
        public int KritikSaranID { get; set; }
        public int SiswaID { get; set; }
        public string Subject { get; set; }
        public string Keterangan { get; set; }
        /// <summary>
        /// The CreatedBy to MemberID group is nullable and may stay null.
        /// </summary>
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual Siswa Siswa { get; set; }
    }
}
