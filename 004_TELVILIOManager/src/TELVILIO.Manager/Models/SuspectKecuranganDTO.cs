/*
 * Three carriers around Kecurangan flags: a listing row per JadwalUjianAbsensiID, a single-row
 * IsFraud update, and a bulk update keyed by JadwalUjianID instead.
 */
using System;

namespace TELVILIO.Manager.Models
{
    public class SuspectKecuranganDTO
    {
        public int JadwalUjianAbsensiID { get; set; }
        public int JadwalUjianID { get; set; }
        public int? SiswaID { get; set; }
        public string SiswaNama { get; set; }
        public string Username { get; set; }
        public string PaketNama { get; set; }
        public DateTime StartUjian { get; set; }
        public DateTime? EndUjian { get; set; }
        public int? TotalFraud { get; set; }
        /// <summary>
        /// IsFraud is nullable here, so a row can be left undecided, while both update types take a
        /// plain bool.
        /// </summary>
        public bool? IsFraud { get; set; }

    }

    public class SuspectKecuranganUpdateDTO {
        public int JadwalUjianAbsensiID { get; set; }
        public bool IsFraud { get; set; }
    }

    public class SuspectKecuranganBulkUpdateDTO
    {
        public bool IsFraud { get; set; }
        public int JadwalUjianID { get; set; }
    }
}
