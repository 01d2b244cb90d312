/*
 * Holds one Silabu record with optional PelajaranID and KelasID; only Pelajaran has a navigation
 * property, which Pelajaran.Silabus mirrors from the other side.
 */
using System;

namespace TELVILIO.Database
{
    public partial class Silabu
    {
        public int SilabusID { get; set; }
        /// <summary>
        /// Both IDs are nullable, so a Silabu can be stored with neither link set.
        /// </summary>
        public Nullable<int> PelajaranID { get; set; }
        public Nullable<int> KelasID { get; set; }
        public string Nama { get; set; }
        public string Keterangan { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual Pelajaran Pelajaran { get; set; }
    }
}
