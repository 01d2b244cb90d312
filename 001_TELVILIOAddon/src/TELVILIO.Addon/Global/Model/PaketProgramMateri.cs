/*
 * Named link item belonging to a PaketProgramID; its key attribute comes from Dapper.Contrib.
 */
using Dapper.Contrib.Extensions;

namespace TELVILIO.Addon.Global.Model
{
    public class PaketProgramMateri : BaseDTO
    {
        [Key]
        public int PaketProgramMateriID { get; set; }
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public string Link { get; set; }
    }
}
