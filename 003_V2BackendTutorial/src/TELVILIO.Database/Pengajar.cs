/*
 * Holds one Pengajar record: required CabangID and UserID with matching virtual Cabang and User
 * properties, personal text fields, and four collections the constructor starts empty.
 * PengajarPelajarans ties it to Pelajaran rows, each link being a separate PengajarPelajaran
 * carrying both IDs.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Pengajar
    {
        public Pengajar()
        {
            this.JadwalDiskusis = new HashSet<JadwalDiskusi>();
            this.JadwalKelas = new HashSet<JadwalKela>();
            this.PengajarPelajarans = new HashSet<PengajarPelajaran>();
            this.JadwalUjians = new HashSet<JadwalUjian>();
        }

        public int PengajarID { get; set; }
        public int CabangID { get; set; }
        /// <summary>
        /// UserID is a plain int matched by the virtual User property; Siswa declares the same
        /// pair.
        /// </summary>
        public int UserID { get; set; }
        public string Kode { get; set; }
        public string NIP { get; set; }
        public string Nama { get; set; }
        public string TempatLahir { get; set; }
        public Nullable<System.DateTime> TanggalLahir { get; set; }
        public string Alamat { get; set; }
        public string Kelamin { get; set; }
        public string Kota { get; set; }
        public string Telepon { get; set; }
        public string Email { get; set; }
        public string UrlFoto { get; set; }
        public string NomorKTP { get; set; }
        /// <summary>
        /// StatusID is a plain int here, while the other records in this document declare their
        /// status field nullable, so an unset Pengajar has status 0 rather than null.
        /// </summary>
        public int StatusID { get; set; }
        public string PendidikanTerakhir { get; set; }
        public string GelarTerakhir { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public string RuangOnlineID { get; set; }
        public virtual Cabang Cabang { get; set; }
        public virtual ICollection<JadwalDiskusi> JadwalDiskusis { get; set; }
        public virtual ICollection<JadwalKela> JadwalKelas { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<PengajarPelajaran> PengajarPelajarans { get; set; }
        public virtual ICollection<JadwalUjian> JadwalUjians { get; set; }
    }
}
