/*
 * One proof-of-payment record for a package purchase, with up to three image URLs and the payer
 * name (AtasNama), joined with student, package, price, status and promo fields for display.
 */
using TELVILIO.Manager.Models;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class PaketProgramBeliBuktiDTO: BaseDTO
    {
        public int PaketProgramBeliBuktiID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public string AtasNama { get; set; }
        public string UrlImage1 { get; set; }
        public string UrlImage2 { get; set; }
        public string UrlImage3 { get; set; }
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        public int HargaAwal { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusStyle { get; set; }
        /// <summary>
        /// Promo fields are nullable; a purchase without a promo leaves them null.
        /// </summary>
        public int? PromoID { get; set; }
        public string PromoKode { get; set; }
        public int? Persentase { get; set; }
        public int? Nominal { get; set; }
        public int? Potongan { get; set; }
    }
}
