/*
 * Carries one Kelas session with its foreign IDs, the matching display names such as NamaCabang
 * and NamaProgram, and an optional DataSiswa list.
 */
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class KelasSesiDTO : BaseDTO
    {
        public int KelasSesiID { get; set; }
        public int CabangID { get; set; }
        public int ProgramID { get; set; }
        public int KelasID { get; set; }
        public int TahunAjaranID { get; set; }
        public int PengajarID { get; set; }
        public string NamaPengajar { get; set; }
        public int Nomor { get; set; }
        public string Nama { get; set; }
        /// <summary>
        /// Kapasitas and StatusID are nullable, so absent values stay null rather than reading 0.
        /// </summary>
        public int? Kapasitas { get; set; }
        public int? StatusID { get; set; }

        public string NamaCabang { get; set; }
        public string NamaProgram { get; set; }
        public string NamaTahunAjar { get; set; }
        public string NamaKelas { get; set; }

        public int Semester { get; set; }
        public string Kode { get; set; }

        /// <summary>
        /// No initializer, so DataSiswa is null until assigned.
        /// </summary>
        public List<SiswaDTO> DataSiswa { get; set; }
    }
}
