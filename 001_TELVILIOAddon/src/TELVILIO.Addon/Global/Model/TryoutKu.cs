/*
 * Links a student to a package and the purchase behind it, with kind, type, price and status.
 * TryoutKuView turns those numbers into enum names.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using TELVILIO.Addon.Global.Enum;

    public class TryoutKu : BaseDTO
    {
        public TryoutKu()
        {
        }

        [Key]
        public int TryoutKuID { get; set; }

        public int SiswaID { get; set; }

        public int PaketProgramID { get; set; }

        public int Jenis { get; set; }

        public int? Tipe { get; set; }

        public int? Harga { get; set; }

        public int? StatusID { get; set; }

        public int PaketProgramBeliID { get; set; }
    }

    public class TryoutKuView : TryoutKu
    {
        public string JenisName
        {
            get { return ((GlobalJenisPaketProgramEnum)this.Jenis).ToString(); }
        }

        public string TipeName
        {
            // Nullable<T>.ToString returns an empty string when there is no value. So a null Tipe
            // or StatusID gives "" here, not null as in PaketProgramView.StatusName.
            get { return ((GlobalTipePaketProgramEnum?)this.Tipe).ToString(); }
        }

        public string StatusName
        {
            get { return ((GlobalDataStatusEnum?)this.StatusID).ToString(); }
        }
    }
}
