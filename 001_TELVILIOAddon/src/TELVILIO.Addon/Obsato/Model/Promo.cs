/*
 * Promo code with percentage, nominal and maximum amounts, the packages it covers through
 * PromoDetail rows, and views that add names and final prices. None of these types computes a
 * discount. PromoCreate and PromoUpdate have identical shapes, each pairing one Promo with its
 * detail rows.
 */
using System.Collections.Generic;
using DC = Dapper.Contrib.Extensions;
using TELVILIO.Addon.Obsato.Enum;

namespace TELVILIO.Addon.Obsato.Model
{
    public class PromoDetail : BaseDTO
    {
        [DC.Key]
        public int PromoDetailID { get; set; }
        public int PromoID { get; set; }
        public int PaketProgramID { get; set; }

    }

    public class PromoDetailView : PromoDetail
    {
        public string NamaPaket { get; set; }
        public int Jenis { get; set; }
        public int Tipe { get; set; }
        public int Harga { get; set; }
        /// <summary>
        /// Casts Jenis to the package tier enum, while PromoView.JenisName casts the promo's Jenis
        /// to ObsatoJenisPromoEnum; the name is the same but the enums differ.
        /// </summary>
        public string JenisName { get { return ((ObsatoJenisPaketProgramEnum)Jenis).ToString(); } }
        public string TipeName { get { return ((ObsatoTipePaketProgramEnum)Tipe).ToString(); } }
    }

    public class Promo : BaseDTO
    {
        [DC.Key]
        public int PromoID { get; set; }
        public string Kode { get; set; }
        public string Referensi { get; set; }
        public int? Jenis { get; set; }
        public int? Persentase { get; set; }
        public int? Nominal { get; set; }
        public int? Maksimal { get; set; }
        public string Keterangan { get; set; }
        public int? StatusID { get; set; }
    }

    public class PromoView : Promo
    {
        public int HargaAkhir { get; set; }
        public string JenisName { get { return Jenis.HasValue ? ((ObsatoJenisPromoEnum)Jenis.Value).ToString() : null; } }
        /// <summary>
        /// Uses ObsatoStatusPaketEnum, the same enum as PaketProgramView.StatusName, and yields
        /// null for a null StatusID.
        /// </summary>
        public string StatusName { get { return StatusID.HasValue ? ((ObsatoStatusPaketEnum)StatusID.Value).ToString() : null; } }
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
        /// <summary>
        /// Prices are double here but HargaAkhir is int in PromoView, so copying across needs a
        /// cast that drops fractions.
        /// </summary>
        public double HargaAkhir { get; set; }
        public double Potongan { get; set; }
        public double HargaPaketSebelumnya { get; set; }
    }
}
