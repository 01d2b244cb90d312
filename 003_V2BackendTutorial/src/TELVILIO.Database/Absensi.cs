/*
 * Plain entity class for the Absensis set of TELVILIOEntities, with no logic and no navigation
 * properties. Only AbsensiID and UserID are non-nullable ints; every other column uses a Nullable
 * type, so an unset value reads back as null rather than zero.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class Absensi
    {
        public int AbsensiID { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> SiswaID { get; set; }
        public Nullable<System.DateTime> CheckIn { get; set; }
        public Nullable<System.DateTime> CheckOut { get; set; }
        /// <summary>
        /// Duration is a separately stored value, and nothing in this class derives it from CheckIn
        /// and CheckOut.
        /// </summary>
        public Nullable<int> Duration { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public int UserID { get; set; }
        public Nullable<int> JadwalStreamingID { get; set; }
    }
}
