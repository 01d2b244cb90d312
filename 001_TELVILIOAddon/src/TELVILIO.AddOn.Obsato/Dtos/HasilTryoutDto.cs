/*
 * Holds one student's aptitude test result with per-subject details and derives display values
 * from them. Each detail computes its own percentage, and the result reads its first detail for
 * IsValid and its first two for FirstType and SecondType, so the order of Details decides those
 * values.
 */
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class TesMinatBakatDTO
    {
        public string SiswaNama { get; set; }
        public int NilaiListening { get; set; }
        public int NilaiStructure { get; set; }
        public int NilaiReading { get; set; }
        public string TanggalMulai { get; set; }
        public string TanggalSelesai { get; set; }
        public string AsalSekolah { get; set; }
        public string AsalKelasNama { get; set; }
        public List<TesMinatBakatDetailDTO> Details { get; set; } = new List<TesMinatBakatDetailDTO>();
        public int NilaiIQ { get; set; }
        /// <summary>
        /// False when Details is empty or when the first detail scores exactly 100 percent; any
        /// other first detail, 0 percent included, gives true.
        /// </summary>
        public bool IsValid {
            get
            {
                var isSuccess = true;
                var detail = Details.FirstOrDefault();
                if (detail == null || detail.Percentage == 100) { isSuccess = false; }
                return isSuccess;
            }
        }

        /// <summary>
        /// Null when Details has no entry at that position (first here, second for SecondType);
        /// otherwise the subject name upper-cased.
        /// </summary>
        public string FirstType { get { var detail = Details.ElementAtOrDefault(0); return detail?.NamaPelajaran.ToUpper(); } }
        public string SecondType { get { var detail = Details.ElementAtOrDefault(1); return detail?.NamaPelajaran.ToUpper(); } }
        public DateTime TanggalUjian { get; set; }
        public string TanggalUjianString { get
            {
                var ci = new System.Globalization.CultureInfo("id-ID");
                return TanggalUjian.ToString("dd MMMM yyyy", ci);
            }
        }
    }

    public class TesMinatBakatDetailDTO
    {
        public string NamaPelajaran { get; set; }
        public double Benar { get; set; }
        public double Salah { get; set; }
        public double TotalSoal { get; set; }
        /// <summary>
        /// Zero when there are no questions or no correct answers; otherwise correct over total as
        /// a percent rounded to two places, so 7 of 9 gives 77.78.
        /// </summary>
        public double Percentage
        {
            get
            {
                if (TotalSoal == 0) { return 0; }
                if (Benar == 0) { return 0; }
                return Math.Round((Benar / TotalSoal) * 100, 2);
            }
        }
    }
}
