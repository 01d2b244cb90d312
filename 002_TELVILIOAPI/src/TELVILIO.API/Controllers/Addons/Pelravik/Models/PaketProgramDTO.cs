/*
 * Data shapes for a program package and for a purchase's payment proof. Readable type and status
 * names are computed from the stored integer codes.
 */
using TELVILIO.Addon.Pelravik.Enum;
using TELVILIO.Common.Extension;
using TELVILIO.Manager.Models;
using System;

namespace TELVILIO.API.Controllers.Addons.Pelravik.Models
{
    public class PaketProgramDTO : BaseDTO
    {
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Jenis { get; set; }
        public string JenisName
        {
            // Casts Jenis to the package-type enum; an unmatched integer is shown as its digits
            // rather than throwing.
            get { return ((PelravikJenisPaketProgramEnum)Jenis).ToString(); }
        }
        public int Harga { get; set; }
        public DateTime? TanggalSelesai { get; set; }
        public string Keterangan { get; set; }
        public string UrlImage { get; set; }
        public int? StatusID { get; set; }
        public string StatusName
        {
            // Returns null when no status is set; otherwise returns the enum member name, or the
            // digits when the number has no matching member.
            get { return StatusID.HasValue ? ((PelravikStatusPaketEnum)StatusID.Value).ToString() : null; }
        }
    }

    /// <summary>
    /// Proof of payment for a purchase. Up to three image URLs are given, along with names, price
    /// and status text filled in by the caller.
    /// </summary>
    public class PaketProgramBeliBuktiDTO : BaseDTO
    {
        public int PaketProgramBeliBuktiID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public string AtasNama { get; set; }
        public string UrlImage1 { get; set; }
        public string UrlImage2 { get; set; }
        public string UrlImage3 { get; set; }
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusStyle { get; set; }
    }
}
