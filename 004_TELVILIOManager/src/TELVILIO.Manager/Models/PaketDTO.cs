/*
 * Paket data carrier whose DataPaketPelajaran list starts empty, so callers can add items without
 * a null check.
 */
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class PaketDTO : BaseDTO
    {
        public int PaketID { get; set; }
        public string Nama { get; set; }
        public string Deskripsi { get; set; }
        public int JumlahPelajaran { get; set; }
        /// <summary>
        /// Nullable, unlike JumlahPelajaran.
        /// </summary>
        public int? TotalSiswa { get; set; }
        public string UrlVideo { get; set; }

        public List<PaketPelajaranDTO> DataPaketPelajaran { get; set; } = new List<PaketPelajaranDTO>();
    }

}
