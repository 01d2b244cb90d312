/*
 * Holds one NilaiUjian record: int values Benar, Salah and Kosong plus ID properties for
 * JadwalUjian, PaketPelajaran, Pelajaran and Siswa, with no navigation properties.
 */
using System;

namespace TELVILIO.Database
{
    public partial class NilaiUjian
    {
        public int NilaiUjianID { get; set; }
        public Nullable<int> JadwalUjianID { get; set; }
        public Nullable<int> PaketPelajaranID { get; set; }
        public int PelajaranID { get; set; }
        public Nullable<int> SiswaID { get; set; }
        public Nullable<int> Benar { get; set; }
        public Nullable<int> Salah { get; set; }
        /// <summary>
        /// Kosong is a plain int, so it reads 0 when unset, while Benar and Salah read null.
        /// </summary>
        public int Kosong { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
    }
}
