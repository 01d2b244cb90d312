/*
 * Holds one Siswa record, the widest class here: required UserID, CabangID, KelasSesiID and
 * ProgramID with matching virtual User, Cabang, KelasSesi and Program properties, many optional
 * personal and family text fields, and three child collections started empty by the constructor.
 * It is the item type of KelasSesi.Siswas and Program.Siswas, and KritikSaran rows point back
 * through SiswaID.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Siswa
    {
        public Siswa()
        {
            this.JadwalDiskusis = new HashSet<JadwalDiskusi>();
            this.JadwalKelasAbsensis = new HashSet<JadwalKelasAbsensi>();
            this.KritikSarans = new HashSet<KritikSaran>();
        }

        public int SiswaID { get; set; }
        public int UserID { get; set; }
        public int CabangID { get; set; }
        /// <summary>
        /// KelasSesiID and ProgramID are plain ints, so a Siswa always carries a value for both; an
        /// unset one reads 0, which a null check will not catch as a missing link.
        /// </summary>
        public int KelasSesiID { get; set; }
        public int ProgramID { get; set; }
        /// <summary>
        /// TahunAjaranID is nullable here but required on KelasSesi, so a Siswa's own TahunAjaranID
        /// can be null while that of its KelasSesi cannot.
        /// </summary>
        public Nullable<int> TahunAjaranID { get; set; }
        public Nullable<System.DateTime> TanggalDaftar { get; set; }
        public string NIS { get; set; }
        public string Nama { get; set; }
        public string Kelamin { get; set; }
        public string Alamat { get; set; }
        public string Telepon { get; set; }
        public string Email { get; set; }
        public string Kota { get; set; }
        public string TempatLahir { get; set; }
        public Nullable<System.DateTime> TanggalLahir { get; set; }
        public string AsalSekolah { get; set; }
        public string NamaAyah { get; set; }
        public string TeleponAyah { get; set; }
        public string WaAyah { get; set; }
        public string NamaIbu { get; set; }
        public string TeleponIbu { get; set; }
        public string WaIbu { get; set; }
        /// <summary>
        /// PengajarID is a nullable int with no navigation property on this class, so reaching the
        /// Pengajar takes a separate lookup by this value.
        /// </summary>
        public Nullable<int> PengajarID { get; set; }
        public string UrlFoto { get; set; }
        public Nullable<int> StatusID { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> MemberID { get; set; }
        /// <summary>
        /// BiayaPendidikanTahun and BiayaHidupBulan use Nullable&lt;long&gt;, unlike the double
        /// cost fields on Passing, so they hold whole numbers only.
        /// </summary>
        public Nullable<long> BiayaPendidikanTahun { get; set; }
        public Nullable<long> BiayaHidupBulan { get; set; }
        /// <summary>
        /// The Smptn and Sbmptn groups are each three nullable number and jurusan pairs, while
        /// UjiMandiri has one value followed by three jurusan fields.
        /// </summary>
        public Nullable<int> Smptn1 { get; set; }
        public Nullable<int> SmptnJurusan1 { get; set; }
        public Nullable<int> Smptn2 { get; set; }
        public Nullable<int> SmptnJurusan2 { get; set; }
        public Nullable<int> Smptn3 { get; set; }
        public Nullable<int> SmptnJurusan3 { get; set; }
        public Nullable<int> Sbmptn1 { get; set; }
        public Nullable<int> SbmptnJurusan1 { get; set; }
        public Nullable<int> Sbmptn2 { get; set; }
        public Nullable<int> SbmptnJurusan2 { get; set; }
        public Nullable<int> Sbmptn3 { get; set; }
        public Nullable<int> SbmptnJurusan3 { get; set; }
        public Nullable<int> UjiMandiri { get; set; }
        public Nullable<int> UjiMandiriJurusan1 { get; set; }
        public Nullable<int> UjiMandiriJurusan2 { get; set; }
        public Nullable<int> UjiMandiriJurusan3 { get; set; }
        public Nullable<int> AsalKelas { get; set; }
        public string PekerjaanIbu { get; set; }
        public string PekerjaanAyah { get; set; }
        public Nullable<int> Tipe { get; set; }
        public string Prefix { get; set; }
        public string PendidikanTerakhir { get; set; }
        public Nullable<int> ProvinsiID { get; set; }
        public Nullable<int> KabupatenID { get; set; }
        public virtual Cabang Cabang { get; set; }
        public virtual ICollection<JadwalDiskusi> JadwalDiskusis { get; set; }
        public virtual ICollection<JadwalKelasAbsensi> JadwalKelasAbsensis { get; set; }
        public virtual KelasSesi KelasSesi { get; set; }
        public virtual ICollection<KritikSaran> KritikSarans { get; set; }
        public virtual Program Program { get; set; }
        public virtual TahunAjaran TahunAjaran { get; set; }
        public virtual User User { get; set; }
    }
}
