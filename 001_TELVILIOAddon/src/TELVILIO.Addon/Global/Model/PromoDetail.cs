/*
 * One PromoDetail row ties a promo to one package; PromoDetailView adds that package's code, name,
 * kind, type and price, with readable names for kind and type.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using TELVILIO.Addon.Global.Enum;

    public class PromoDetail : BaseDTO
    {   
        public PromoDetail()
        {
        }

        [Key]
        public int PromoDetailID { get; set; }

        public int PromoID { get; set; }

        public int PaketProgramID { get; set; }
    }

    public class PromoDetailView : PromoDetail
    {
        public string KodePaket { get; set; }

        public string NamaPaket { get; set; }

        public int Jenis { get; set; }

        public int Tipe { get; set; }

        public int Harga { get; set; }

        public string JenisName
        {
            // Jenis and Tipe are plain ints, so an unset value casts as 0 and prints the member
            // for 0, or "0" if there is none.
            get { return ((GlobalJenisPaketProgramEnum)this.Jenis).ToString(); }
        }

        public string TipeName
        {
            get { return ((GlobalTipePaketProgramEnum)this.Tipe).ToString(); }
        }
    }
}
