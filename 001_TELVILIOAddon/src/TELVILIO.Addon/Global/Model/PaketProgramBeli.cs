/*
 * Records a student's purchase of a package: starting amount, discount, final price, optional
 * promo, payment transaction identifiers and state, payment method, kind, bundle flag and optional
 * transaction expiry. PaketProgramBeliView adds the package name and a readable kind.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using TELVILIO.Addon.Global.Enum;
    using System;

    public class PaketProgramBeli : BaseDTO
    {
        public PaketProgramBeli()
        {
        }

        [Key]
        public int PaketProgramBeliID { get; set; }

        public int PaketProgramID { get; set; }

        /// <summary>
        /// HargaAwal and Potongan are nullable while Harga is a plain int, so a purchase without a
        /// discount can leave the first two null.
        /// </summary>
        public int? HargaAwal { get; set; }

        public int? Potongan { get; set; }

        public int Harga { get; set; }

        public int StatusID { get; set; }

        public int SiswaID { get; set; }

        public int? PromoID { get; set; }

        public string PromoKode { get; set; }

        public string OrderTransaction { get; set; }

        public string TokenTransaction { get; set; }

        public int StatusTransaction { get; set; }

        public int MetodeBayar { get; set; }

        public int Jenis { get; set; }

        public bool IsBundle { get; set; }

        public DateTime? ExpiredTransaction { get; set; }
    }

    public class PaketProgramBeliView : PaketProgramBeli
    {
        public string Nama { get; set; }

        public string JenisName
        {
            // A Jenis value with no matching GlobalJenisPaketProgramEnum member prints as its
            // digits.
            get { return ((GlobalJenisPaketProgramEnum)this.Jenis).ToString(); }
        }
    }
}
