/*
 * Holds one LoginHistory record with required int MemberID and UserID, optional dates and text
 * fields, and nullable double Latitude and Longitude; it declares no navigation properties.
 */
using System;

namespace TELVILIO.Database
{
    public partial class LoginHistory
    {
        public int LoginHistoryID { get; set; }
        public int MemberID { get; set; }
        public int UserID { get; set; }
        public string Username { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<System.DateTime> ExpiredDate { get; set; }
        public string MacAddress { get; set; }
        public Nullable<double> Latitude { get; set; }
        public Nullable<double> Longitude { get; set; }
        public string ClientIP { get; set; }
    }
}
