/*
 * Named link item belonging to a PaketProgramDetailID, carrying the shared audit fields of
 * BaseDTO.
 */
using Dapper;

namespace TELVILIO.Addon.Global.Model
{
    public class PaketProgramDetailMateri : BaseDTO
    {
        [Key]
        public int PaketProgramDetailMateriID { get; set; }
        public int PaketProgramDetailID { get; set; }
        public string Nama { get; set; }
        public string Link { get; set; }
    }
}
