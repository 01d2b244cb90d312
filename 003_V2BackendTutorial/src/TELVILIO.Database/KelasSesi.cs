/*
 * Holds one KelasSesi record: an int key, required int foreign keys, optional nullable columns,
 * and virtual navigation properties to Cabang, Kela, Program and TahunAjaran plus four child
 * collections. The constructor fills every collection first, so callers can add children without a
 * null check.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class KelasSesi
    {
        public KelasSesi()
        {
            this.JadwalKelas = new HashSet<JadwalKela>();
            this.JadwalStreamings = new HashSet<JadwalStreaming>();
            this.Siswas = new HashSet<Siswa>();
            this.JadwalUjians = new HashSet<JadwalUjian>();
        }

        /// <summary>
        /// Unset non-nullable ints default to 0, so a new KelasSesi has CabangID, ProgramID and the
        /// other required IDs at 0, not null.
        /// </summary>
        public int KelasSesiID { get; set; }
        public int CabangID { get; set; }
        public int ProgramID { get; set; }
        public int KelasID { get; set; }
        public int TahunAjaranID { get; set; }
        public int PengajarID { get; set; }
        public int Nomor { get; set; }
        public string Nama { get; set; }
        public Nullable<int> Kapasitas { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public string Kode { get; set; }
        /// <summary>
        /// Navigation members are virtual, so a derived type can override them.
        /// </summary>
        public virtual Cabang Cabang { get; set; }
        public virtual ICollection<JadwalKela> JadwalKelas { get; set; }
        public virtual Kela Kela { get; set; }
        public virtual Program Program { get; set; }
        public virtual TahunAjaran TahunAjaran { get; set; }
        public virtual ICollection<JadwalStreaming> JadwalStreamings { get; set; }
        public virtual ICollection<Siswa> Siswas { get; set; }
        public virtual ICollection<JadwalUjian> JadwalUjians { get; set; }
    }
}
