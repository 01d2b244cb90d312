/*
 * Holds one Program record and is the parent of KelasSesis and Siswas, both started empty by the
 * constructor; KelasSesi and Siswa each point back through a required ProgramID.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Program
    {
        public Program()
        {
            this.KelasSesis = new HashSet<KelasSesi>();
            this.Siswas = new HashSet<Siswa>();
        }

        public int ProgramID { get; set; }
        public string Nama { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        /// <summary>
        /// MaksimalPertemuan is a plain int, so an unset Program reads 0 rather than null.
        /// </summary>
        public int MaksimalPertemuan { get; set; }
        public virtual ICollection<KelasSesi> KelasSesis { get; set; }
        public virtual ICollection<Siswa> Siswas { get; set; }
    }
}
