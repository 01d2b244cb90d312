/*
 * Entity for the Cabangs set that heads six collections: JadwalDiskusi, JadwalKela, KelasSesi,
 * Pengajar, Siswa and JadwalUjian rows. It also holds one User reference matched by the required
 * UserID. Contact details are plain strings, and the audit columns are nullable.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class Cabang
    {
        /// <summary>
        /// Starts each collection navigation property as an empty HashSet, so children can be added
        /// to a new Cabang without a null check. Because it is a set, adding the same item twice
        /// keeps one copy under the element type's equality.
        /// </summary>
        public Cabang()
        {
            this.JadwalDiskusis = new HashSet<JadwalDiskusi>();
            this.JadwalKelas = new HashSet<JadwalKela>();
            this.KelasSesis = new HashSet<KelasSesi>();
            this.Pengajars = new HashSet<Pengajar>();
            this.Siswas = new HashSet<Siswa>();
            this.JadwalUjians = new HashSet<JadwalUjian>();
        }
    
        public int CabangID { get; set; }
        public int UserID { get; set; }
        public string Nama { get; set; }
        public string Alamat { get; set; }
        public string Kota { get; set; }
        public string Telepon { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public virtual ICollection<JadwalDiskusi> JadwalDiskusis { get; set; }
        public virtual ICollection<JadwalKela> JadwalKelas { get; set; }
        public virtual ICollection<KelasSesi> KelasSesis { get; set; }
        /// <summary>
        /// Navigation properties are virtual so Entity Framework can override them in proxy
        /// subclasses for lazy loading when that is enabled. User is single-valued, unlike the
        /// collections around it.
        /// </summary>
        public virtual User User { get; set; }
        public virtual ICollection<Pengajar> Pengajars { get; set; }
        public virtual ICollection<Siswa> Siswas { get; set; }
        public virtual ICollection<JadwalUjian> JadwalUjians { get; set; }
    }
}
