/*
 * TahunAjaran row with a Kode, a Tahun string and a required int Semester, plus an optional
 * StatusID, audit fields, MemberID, and its KelasSesi and Siswa collections.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class TahunAjaran
    {
        /// <summary>
        /// Both collections start as empty sets, so rows can be added to a new TahunAjaran without
        /// a null check.
        /// </summary>
        public TahunAjaran()
        {
            this.KelasSesis = new HashSet<KelasSesi>();
            this.Siswas = new HashSet<Siswa>();
        }
    
        public int TahunAjaranID { get; set; }
        public string Kode { get; set; }
        public string Tahun { get; set; }
        public int Semester { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual ICollection<KelasSesi> KelasSesis { get; set; }
        public virtual ICollection<Siswa> Siswas { get; set; }
    }
}
