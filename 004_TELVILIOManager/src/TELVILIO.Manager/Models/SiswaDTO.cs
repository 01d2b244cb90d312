/*
 * Full Siswa record holding identity and contact data, parent details and lists of Jadwal items.
 * It also stores three Smptn and three Sbmptn choice and Jurusan pairs, plus one UjiMandiri choice
 * with three Jurusan slots, each stored as an ID with a matching name string. StatusName is
 * derived from StatusID when read; every other member is a plain property. The three Jadwal lists
 * have no initializer and stay null until set.
 */
using TELVILIO.Manager.Enum;
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class SiswaDTO : BaseDTO
    {
        public int SiswaID { get; set; }
        public int UserID { get; set; }
        public int CabangID { get; set; }
        /// <summary>
        /// KelasSesiID, ProgramID and CabangID are non-nullable, so they read 0 when not set,
        /// whereas TahunAjaranID and PengajarID can be null.
        /// </summary>
        public int KelasSesiID { get; set; }
        public int ProgramID { get; set; }
        public int? TahunAjaranID { get; set; }
        public DateTime? TanggalDaftar { get; set; }
        public string NIS { get; set; }
        public string Nama { get; set; }
        public string Kelamin { get; set; }
        public string Alamat { get; set; }
        public string Telepon { get; set; }
        public string Email { get; set; }
        public string Kota { get; set; }
        public string TempatLahir { get; set; }
        public DateTime? TanggalLahir { get; set; }
        public string AsalSekolah { get; set; }
        public string NamaAyah { get; set; }
        public string TeleponAyah { get; set; }
        public string WaAyah { get; set; }
        public string PekerjaanAyah { get; set; }
        public string NamaIbu { get; set; }
        public string TeleponIbu { get; set; }
        public string WaIbu { get; set; }
        public string PekerjaanIbu { get; set; }
        public int? PengajarID { get; set; }
        public string UrlFoto { get; set; }
        public int? StatusID { get; set; }
        public string NamaCabang { get; set; }
        public string NamaPengajar { get; set; }
        public string NamaKelasSesi { get; set; }
        public string NamaTahunAjaran { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Uses the same mapping as DataStatusEnum: 1 gives Active, 2 gives "Not Active" and 3
        /// gives Deleted. A null StatusID compares false to all three, so it yields "None", as does
        /// any other number.
        /// </summary>
        public string StatusName
        {
            get
            {
                string result = "None";

                if (StatusID == 1)
                {
                    result = "Active";
                }
                else if (StatusID == 2)
                {
                    result = "Not Active";
                }
                else if (StatusID == 3)
                {
                    result = "Deleted";
                }

                return result;
            }
        }
        /// <summary>
        /// Nullable long amounts, so values beyond int range still fit.
        /// </summary>
        public long? BiayaPendidikanTahun { get; set; }
        public long? BiayaHidupBulan { get; set; }
        /// <summary>
        /// Each numbered field (Smptn1 with SmptnJurusan1, and so on) is a nullable int whose
        /// display text is carried separately in the matching Name property below.
        /// </summary>
        public int? Smptn1 { get; set; }
        public int? SmptnJurusan1 { get; set; }
        public int? Smptn2 { get; set; }
        public int? SmptnJurusan2 { get; set; }
        public int? Smptn3 { get; set; }
        public int? SmptnJurusan3 { get; set; }
        public int? Sbmptn1 { get; set; }
        public int? SbmptnJurusan1 { get; set; }
        public int? Sbmptn2 { get; set; }
        public int? SbmptnJurusan2 { get; set; }
        public int? Sbmptn3 { get; set; }
        public int? SbmptnJurusan3 { get; set; }
        /// <summary>
        /// UjiMandiri has a single choice but three Jurusan slots, unlike the paired Smptn and
        /// Sbmptn fields.
        /// </summary>
        public int? UjiMandiri { get; set; }
        public int? UjiMandiriJurusan1 { get; set; }
        public int? UjiMandiriJurusan2 { get; set; }
        public int? UjiMandiriJurusan3 { get; set; }
        /// <summary>
        /// The names are plain strings set independently of the IDs above; nothing in this type
        /// keeps them in step.
        /// </summary>
        public string Smptn1Name { get; set; }
        public string SmptnJurusan1Name { get; set; }
        public string Smptn2Name { get; set; }
        public string SmptnJurusan2Name { get; set; }
        public string Smptn3Name { get; set; }
        public string SmptnJurusan3Name { get; set; }
        public string Sbmptn1Name { get; set; }
        public string SbmptnJurusan1Name { get; set; }
        public string Sbmptn2Name { get; set; }
        public string SbmptnJurusan2Name { get; set; }
        public string Sbmptn3Name { get; set; }
        public string SbmptnJurusan3Name { get; set; }
        public string UjiMandiriName { get; set; }
        public string UjiMandiriJurusan1Name { get; set; }
        public string UjiMandiriJurusan2Name { get; set; }
        public string UjiMandiriJurusan3Name { get; set; }
        /// <summary>
        /// Non-nullable int, so it is 0 when not assigned.
        /// </summary>
        public int AbsensiHariIni { get; set; }
        /// <summary>
        /// AsalKelas is nullable here, while ProfileDTO.AsalKelas is a plain int.
        /// </summary>
        public int? AsalKelas { get; set; }
        public string AsalKelasNama { get; set; }
        public List<JadwalKelasDTO> DataJadwalKelas { get; set; }
        public List<JadwalUjianDTO> DataJadwalUjian { get; set; }
        public List<JadwalDiskusiDTO> DataJadwalDiskusi { get; set; }

        public int? Tipe { get; set; }
        public string Password { get; set; }

        public string Prefix { get; set; }
        public string PendidikanTerakhir { get; set; }
        public int? ProvinsiID { get; set; }
        public int? KabupatenID { get; set; }
    }
}
