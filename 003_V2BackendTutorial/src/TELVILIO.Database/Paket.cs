/*
 * Holds one Paket record with nullable TotalSiswa, UrlVideo and NilaiRataRata values and two child
 * collections, PaketPelajarans and JadwalUjians, each started empty by the constructor.
 */
using TELVILIO.Database;
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Paket
    {
        public Paket()
        {
            this.PaketPelajarans = new HashSet<PaketPelajaran>();
            this.JadwalUjians = new HashSet<JadwalUjian>();
        }

        public int PaketID { get; set; }
        public string Nama { get; set; }
        public string Deskripsi { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> TotalSiswa { get; set; }
        public string UrlVideo { get; set; }
        public Nullable<double> NilaiRataRata { get; set; }
        /// <summary>
        /// PaketPelajaran rows point back here through their required PaketID and their Paket
        /// property.
        /// </summary>
        public virtual ICollection<PaketPelajaran> PaketPelajarans { get; set; }
        public virtual ICollection<JadwalUjian> JadwalUjians { get; set; }
    }
}
