/*
 * User row: a required RoleID and MemberID, Username and Password strings, an optional StatusID
 * and audit fields. It links to one Role and to collections of Cabang, Pengajar and Siswa rows.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class User
    {
        /// <summary>
        /// The three collections start as empty sets, so they are never null on a new User.
        /// </summary>
        public User()
        {
            this.Cabangs = new HashSet<Cabang>();
            this.Pengajars = new HashSet<Pengajar>();
            this.Siswas = new HashSet<Siswa>();
        }
    
        public int UserID { get; set; }
        public int RoleID { get; set; }
        /// <summary>
        /// MemberID is required here, unlike the nullable MemberID on Soal or Video.
        /// </summary>
        public int MemberID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public virtual ICollection<Cabang> Cabangs { get; set; }
        public virtual ICollection<Pengajar> Pengajars { get; set; }
        public virtual Role Role { get; set; }
        public virtual ICollection<Siswa> Siswas { get; set; }
    }
}
