/*
 * UserDevice row recording a DeviceID, UserAgent and ClientIP for a required MemberID and UserID,
 * with nullable created and updated dates.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class UserDevice
    {
        public int UserDeviceID { get; set; }
        public int MemberID { get; set; }
        public int UserID { get; set; }
        public string DeviceID { get; set; }
        public string UserAgent { get; set; }
        public string ClientIP { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
    }
}
