/*
 * Plain entity class for the AbsensiTokens set of TELVILIOEntities, carrying a Token string with
 * its ExpiredDate and an optional UsedDate. Id, ExpiredDate and UserID are non-nullable, so
 * ExpiredDate always holds a value once loaded. UsedDate stays null until code sets it, and
 * JadwalStreamingID can point to a JadwalStreaming row.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class AbsensiToken
    {
        public int Id { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> SiswaID { get; set; }
        public string Token { get; set; }
        public System.DateTime ExpiredDate { get; set; }
        public Nullable<int> TypeID { get; set; }
        public Nullable<System.DateTime> UsedDate { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public int UserID { get; set; }
        public Nullable<int> JadwalStreamingID { get; set; }
    }
}
