/*
 * Named link item of a PaketProgramVideoID with an optional Type; the view carries only Nama, Link
 * and Type, without ids or audit fields.
 */
using Dapper;

namespace TELVILIO.Addon.Global.Model
{
    public class PaketProgramVideoMateri : BaseDTO
    {
        [Key]
        public int PaketProgramVideoMateriID { get; set; }
        public int PaketProgramVideoID { get; set; }
        public string Nama { get; set; }
        public string Link { get; set; }
        public int? Type { get; set; }
    }

    public class PaketProgramVideoMateriView
    {
        public string Nama { get; set; }
        public string Link { get; set; }
        public int? Type { get; set; }
    }
}
