/*
 * Join row that ties one TryoutKu entry and one package detail to a passing record and its detail
 * by ID.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;

    public class TryoutKuPassing : BaseDTO
    {
        public TryoutKuPassing()
        {
        }

        [Key]
        public int TryoutKuPassingID { get; set; }

        public int TryoutKuID { get; set; }

        public int PaketProgramDetailID { get; set; }

        public int PassingID { get; set; }

        public int PassingDetailID { get; set; }
    }
}
