/*
 * Holds one PaketPelajaran record linking a Paket and a Pelajaran through required PaketID and
 * PelajaranID, with virtual Paket and Pelajaran properties and two child collections started
 * empty. It is the item type of both Paket.PaketPelajarans and Pelajaran.PaketPelajarans.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class PaketPelajaran
    {
        public PaketPelajaran()
        {
            this.JadwalUjianNilais = new HashSet<JadwalUjianNilai>();
            this.Soals = new HashSet<Soal>();
        }

        public int PaketPelajaranID { get; set; }
        public int PaketID { get; set; }
        public int PelajaranID { get; set; }
        public Nullable<int> ReferenceID { get; set; }
        /// <summary>
        /// Seq, Durasi, Istirahat, TipeSkor and JumlahSoal are all nullable, so a row can be saved
        /// with none of them set; Durasi and Istirahat are doubles and can hold fractions.
        /// </summary>
        public Nullable<int> Seq { get; set; }
        public Nullable<double> Durasi { get; set; }
        public Nullable<double> Istirahat { get; set; }
        public Nullable<int> TipeSkor { get; set; }
        public Nullable<int> JumlahSoal { get; set; }
        public string IndukPertanyaan { get; set; }
        public string FileAudio { get; set; }
        public Nullable<int> MemberID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> Jenis { get; set; }
        public virtual ICollection<JadwalUjianNilai> JadwalUjianNilais { get; set; }
        public virtual Paket Paket { get; set; }
        public virtual Pelajaran Pelajaran { get; set; }
        public virtual ICollection<Soal> Soals { get; set; }
    }
}
