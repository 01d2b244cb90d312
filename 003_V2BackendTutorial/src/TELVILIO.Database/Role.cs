/*
 * Holds one Role record with Code and Name text and a Users collection the constructor starts
 * empty.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Role
    {
        public Role()
        {
            this.Users = new HashSet<User>();
        }

        public int RoleID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Spelled StatusId with lower-case d, unlike StatusID elsewhere, so code matching by name
        /// must use this spelling.
        /// </summary>
        public Nullable<int> StatusId { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual ICollection<User> Users { get; set; }
    }
}
