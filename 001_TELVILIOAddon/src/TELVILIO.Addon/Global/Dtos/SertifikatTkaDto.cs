/*
 * Holds the data for a TKA result certificate: student identity, exam and print dates, academic
 * year, and two score lists split into required and elective subjects. Each detail row sorts its
 * own score into a band.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System;
    using System.Collections.Generic;

    public class SertifikatTkaDto
    {
        public string SiswaNama { get; set; }
        public string AsalSekolah { get; set; }
        public string TempatLahir { get; set; }
        public DateTime? TanggalLahir { get; set; }
        public string NIS { get; set; }
        public string UserName { get; set; }
        public DateTime TanggalUjian { get; set; }
        public DateTime TanggalCetak { get; set; }
        public string NamaTahunAjaran { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, so callers can Add without a null check.
        /// </summary>
        public List<SertifikatTkaDetailDto> PelajaranWajib { get; set; } = new List<SertifikatTkaDetailDto>();
        public List<SertifikatTkaDetailDto> PelajaranPilihan { get; set; } = new List<SertifikatTkaDetailDto>();
    }

    public class SertifikatTkaDetailDto
    {
        public int PaketPelajaranID { get; set; }
        public string Pelajaran { get; set; }

        public double Skor { get; set; }

        /// <summary>
        /// Splits 0 to 100 into four bands with the upper edge included: 25 gives KURANG, 25.5
        /// MEMADAI, 75 BAIK, 100 ISTIMEWA; below 0, above 100 or NaN gives INVALID.
        /// </summary>
        public string Kategori
        {
            get
            {
                if (Skor >= 0 && Skor <= 25)
                {
                    return "KURANG";
                }
                else if (Skor > 25 && Skor <= 50)
                {
                    return "MEMADAI";
                }
                else if (Skor > 50 && Skor <= 75)
                {
                    return "BAIK";
                }
                else if (Skor > 75 && Skor <= 100)
                {
                    return "ISTIMEWA";
                }
                else
                {
                    return "INVALID";
                }


            }
        }

        public int? Benar { get; set; }
        public int? Salah { get; set; }
        public int? Kosong { get; set; }
        public int? JumlahSoal { get; set; }
    }
}
