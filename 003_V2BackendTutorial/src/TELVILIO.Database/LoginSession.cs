/*
 * Holds one LoginSession record whose first property is the string Token, alongside required
 * MemberID and UserID and two nullable dates.
 */
using System;

namespace TELVILIO.Database
{
    public partial class LoginSession
    {
        public string Token { get; set; }
        public int MemberID { get; set; }
        public int UserID { get; set; }
        public string Username { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<System.DateTime> ExpiredDate { get; set; }
    }
}
