/*
 * Holds one Pelajaran record and is the shared parent of seven collections, Ebooks,
 * JadwalDiskusis, JadwalKelas, Silabus, Videos, PengajarPelajarans and PaketPelajarans, each set
 * to an empty HashSet by the constructor.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Pelajaran
    {
        public Pelajaran()
        {
            this.Ebooks = new HashSet<Ebook>();
            this.JadwalDiskusis = new HashSet<JadwalDiskusi>();
            this.JadwalKelas = new HashSet<JadwalKela>();
            // Silabus holds Silabu objects; each Silabu links back through a nullable PelajaranID,
            // so a Silabu may exist with no Pelajaran at all.
            this.Silabus = new HashSet<Silabu>();
            this.Videos = new HashSet<Video>();
            this.PengajarPelajarans = new HashSet<PengajarPelajaran>();
            this.PaketPelajarans = new HashSet<PaketPelajaran>();
        }

        public int PelajaranID { get; set; }
        public string Kode { get; set; }
        public string Nama { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        /// <summary>
        /// NilaiPassing is a nullable double, so null and 0.0 are distinct states.
        /// </summary>
        public Nullable<double> NilaiPassing { get; set; }
        public virtual ICollection<Ebook> Ebooks { get; set; }
        public virtual ICollection<JadwalDiskusi> JadwalDiskusis { get; set; }
        public virtual ICollection<JadwalKela> JadwalKelas { get; set; }
        public virtual ICollection<Silabu> Silabus { get; set; }
        public virtual ICollection<Video> Videos { get; set; }
        /// <summary>
        /// PengajarPelajaran rows reach this class through a required int PelajaranID, so each one
        /// carries some Pelajaran id, 0 if never set.
        /// </summary>
        public virtual ICollection<PengajarPelajaran> PengajarPelajarans { get; set; }
        public virtual ICollection<PaketPelajaran> PaketPelajarans { get; set; }
    }
}
