/*
 * UserResetPass row: a Username, Email and NomorHP with a Token, a required ExpiredDate, an
 * optional StatusID and audit fields, for a required MemberID.
 */
namespace TELVILIO.Database
{
    using System;
    
    public partial class UserResetPass
    {
        public int UserResetPassID { get; set; }
        public int MemberID { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string NomorHP { get; set; }
        public string Token { get; set; }
        public System.DateTime ExpiredDate { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
    }
}
