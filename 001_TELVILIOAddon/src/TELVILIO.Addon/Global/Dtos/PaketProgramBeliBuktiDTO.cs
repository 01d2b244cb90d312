/*
 * Shapes a payment-proof record for a package purchase: payer name, up to three image URLs,
 * student and package names, price, status display fields and optional promo discount values.
 * PembelianPaketDto extends it with package ID, email, an open-ended image URL list and the
 * package's schedule rows for a fuller purchase view.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using Enum;
    using TELVILIO.Manager.Models;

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

        public int? PromoID { get; set; }

        public string PromoKode { get; set; }

        public int? Persentase { get; set; }

        public int? Nominal { get; set; }

        public int? Potongan { get; set; }

        public string Telepon { get; set; }
        public bool? AllowApprove { get; set; }
    }

    public class PembelianPaketDto : PaketProgramBeliBuktiDTO
    {
        public int PaketProgramID { get; set; }

        public string Email { get; set; }

        public System.Collections.Generic.List<string> UrlImages { get; set; }

        public System.Collections.Generic.List<TELVILIO.Addon.Global.Model.PaketProgramDetailView> JadwalTryouts { get; set; }

        /// <summary>
        /// Null by default, so an unset payment method stays distinct from 0, which
        /// GlobalMetodeBayarEnum names Lainnya.
        /// </summary>
        public int? MetodeBayar { get; set; } = null;

        public int SiswaID { get; set; }
    }
}
