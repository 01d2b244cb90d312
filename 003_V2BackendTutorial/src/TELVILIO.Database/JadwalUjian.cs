/*
 * Entity for the JadwalUjians set that ties a schedule to a Cabang, KelasSesi, Paket and Pengajar.
 * It owns two collections: JadwalUjianAbsensi rows, each of which owns JadwalUjianNilai rows, and
 * Kantong rows keyed by SoalID. KelasSesiID and PengajarID are required, while CabangID and
 * PaketID may be null, so the Cabang and Paket navigation properties can be empty.
 */
namespace TELVILIO.Database
{
    using System;
    using System.Collections.Generic;
    
    public partial class JadwalUjian
    {
        /// <summary>
        /// Both collections start as empty HashSets, so a new schedule can receive
        /// JadwalUjianAbsensi and Kantong rows before it is saved.
        /// </summary>
        public JadwalUjian()
        {
            this.JadwalUjianAbsensis = new HashSet<JadwalUjianAbsensi>();
            this.Kantongs = new HashSet<Kantong>();
        }
    
        public int JadwalUjianID { get; set; }
        public Nullable<int> CabangID { get; set; }
        public int KelasSesiID { get; set; }
        public Nullable<int> PaketID { get; set; }
        public int PengajarID { get; set; }
        public int Sesi { get; set; }
        public string KodeKelas { get; set; }
        public string Program { get; set; }
        /// <summary>
        /// Durasi is a double stored apart from the required Tanggal and TanggalSelesai, and
        /// nothing here checks that they agree or that the end follows the start.
        /// </summary>
        public double Durasi { get; set; }
        public System.DateTime Tanggal { get; set; }
        public System.DateTime TanggalSelesai { get; set; }
        public Nullable<int> Jenis { get; set; }
        public Nullable<int> JenisWaktu { get; set; }
        public Nullable<bool> IsFullDay { get; set; }
        public Nullable<int> MemberID { get; set; }
        /// <summary>
        /// NilaiRataRata and TotalSiswa are stored values that this class does not compute from
        /// JadwalUjianAbsensis.
        /// </summary>
        public Nullable<double> NilaiRataRata { get; set; }
        public Nullable<int> TotalSiswa { get; set; }
        public Nullable<bool> HideTimer { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public string Token { get; set; }
        public Nullable<int> LayoutUjian { get; set; }
        public Nullable<bool> UsePreventFraud { get; set; }
        public Nullable<bool> UseRandomQuestion { get; set; }
        public virtual Cabang Cabang { get; set; }
        public virtual KelasSesi KelasSesi { get; set; }
        public virtual Paket Paket { get; set; }
        public virtual Pengajar Pengajar { get; set; }
        public virtual ICollection<JadwalUjianAbsensi> JadwalUjianAbsensis { get; set; }
        public virtual ICollection<Kantong> Kantongs { get; set; }
    }
}
