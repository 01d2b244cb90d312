/*
 * Dapper.Contrib row pairing one PaketProgramID with one JadwalUjianID, keyed by
 * PaketProgramDetailID.
 */
using Dapper.Contrib.Extensions;
namespace TELVILIO.Addon.Priteno.Model
{
    public class PaketProgramDetail:BaseDTO
    {
        [Key]
        public int PaketProgramDetailID { get; set; }
        public int PaketProgramID { get; set; }
        public int JadwalUjianID { get; set; }
    }
}
