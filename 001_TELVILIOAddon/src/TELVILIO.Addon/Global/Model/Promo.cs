/*
 * Defines a promo code with kind, percentage, nominal, maximum, description and status. PromoView
 * adds a final price, readable names and its package links. PromoCreate and PromoUpdate pair a
 * Promo with its PromoDetail rows. PromoUsingView carries the amounts from applying a promo as
 * doubles.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using TELVILIO.Addon.Global.Enum;
    using System.Collections.Generic;

    public class Promo : BaseDTO
    {
        public Promo()
        {
        }

        [Key]
        public int PromoID { get; set; }

        public string Kode { get; set; }

        public string Referensi { get; set; }

        public int? Jenis { get; set; }

        /// <summary>
        /// Persentase, Nominal and Maksimal are all nullable, and nothing in this type ties which
        /// one applies to Jenis.
        /// </summary>
        public int? Persentase { get; set; }

        public int? Nominal { get; set; }

        public int? Maksimal { get; set; }

        public string Keterangan { get; set; }

        public int? StatusID { get; set; }
    }

    public class PromoView : Promo
    {
        public int HargaAkhir { get; set; }

        public string JenisName
        {
            get
            {
                if (this.Jenis.HasValue)
                {
                    return ((GlobalJenisPromoEnum)this.Jenis.Value).ToString();
                }
                // A null Jenis gives an empty string here, while a null StatusID makes StatusName
                // null.
                return string.Empty;
            }
        }

        public string StatusName
        {
            get { return ((GlobalStatusPaketEnum?)this.StatusID)?.ToString(); }
        }

        public List<PromoDetailView> PromoDetails { get; set; }
    }

    public class PromoUpdate
    {
        public Promo Promo { get; set; }

        public List<PromoDetail> PromoDetails { get; set; }
    }

    public class PromoCreate
    {
        public Promo Promo { get; set; }

        public List<PromoDetail> PromoDetails { get; set; }
    }

    public class PromoUsingView : Promo
    {
        public double HargaAkhir { get; set; }

        public double Potongan { get; set; }

        public double HargaPaketSebelumnya { get; set; }
    }
}
