/*
 * A class schedule entry whose foreign keys, date, duration and status are all nullable. It
 * carries display names for linked records and a per-student attendance list. Each SiswaAbsenDTO
 * row points back through JadwalKelasID and adds the student's NIS and name for display.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class JadwalKelasDTO : BaseDTO
    {
        public int JadwalKelasID { get; set; }
        public int? CabangID { get; set; }
        public int? KelasSesiID { get; set; }
        public int? PelajaranID { get; set; }
        public int? PengajarID { get; set; }
        public int? Durasi { get; set; }
        public DateTime? Tanggal { get; set; }
        public int? Ref { get; set; }
        /// <summary>
        /// RevisiTanggal is kept separately from Tanggal, so setting a revised date does not change
        /// the original one.
        /// </summary>
        public DateTime? RevisiTanggal { get; set; }
        public int? StatusID { get; set; }
        public int? MetodeID { get; set; }
        public int? SilabusID { get; set; }
        public string Catatan { get; set; }
        // navigation
        public string NamaPengajar { get; set; }
        public string NamaCabang { get; set; }
        public string NamaPelajaran { get; set; }
        public string NamaKelas { get; set; }
        public string NamaSilabus { get; set; }
        public string KodePelajaran { get; set; }
        /// <summary>
        /// The names come in pairs, such as NamaPelajaran and PelajaranNama. Each pair is two
        /// independent properties, and nothing here keeps them equal, so each has to be filled by
        /// whatever code reads it.
        /// </summary>
        public string PelajaranNama { get; set; }
        public string PelajaranKode { get; set; }
        public string PengajarNama { get; set; }
        public string CabangNama { get; set; }
        public string KelasSesiNama { get; set; }
        public string SilabusNama { get; set; }
        /// <summary>
        /// SiswaAbsensi has no initializer and is null until a list is assigned.
        /// </summary>
        public List<SiswaAbsenDTO> SiswaAbsensi { get; set; }
    }

    /// <summary>
    /// One student's attendance row for a class schedule. Absen and Sikap are free text, and
    /// PostTest is an optional integer score.
    /// </summary>
    public class SiswaAbsenDTO : BaseDTO
    {
        public int JadwalKelasAbsensiID { get; set; }
        public int JadwalKelasID { get; set; }
        public int SiswaID { get; set; }
        public string Absen { get; set; }
        public string Sikap { get; set; }
        public int? PostTest { get; set; }
        public string Saran { get; set; }
        public string NIS { get; set; }
        public string Nama { get; set; }
    }
}
