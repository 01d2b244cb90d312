/*
 * A bundle option of one package with kind, quantity, price and an ordering number Seq. The view
 * type adds nothing, and PaketProgramUpdate carries the base type while PaketProgramView carries
 * the view.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper;

    public class PaketProgramBundling : BaseDTO
    {
        public PaketProgramBundling()
        {
        }

        [Key]
        public int PaketProgramBundlingID { get; set; }

        public int PaketProgramID { get; set; }

        public int Jenis { get; set; }

        public int Jumlah { get; set; }

        public int Harga { get; set; }

        public int Seq { get; set; }
    }

    public class PaketProgramBundlingView : PaketProgramBundling
    {
        public PaketProgramBundlingView()
        {
        }
    }
}
