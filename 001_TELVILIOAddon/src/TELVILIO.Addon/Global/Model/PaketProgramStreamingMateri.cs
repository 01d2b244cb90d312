/*
 * Named link item of a PaketProgramStreamingID with an optional Type; the view carries only Nama,
 * Link and Type, without ids or audit fields.
 */
using Dapper;

namespace TELVILIO.Addon.Global.Model
{
    public class PaketProgramStreamingMateri : BaseDTO
    {
        [Key]
        public int PaketProgramStreamingMateriID { get; set; }
        public int PaketProgramStreamingID { get; set; }
        public string Nama { get; set; }
        public int? Type { get; set; }
        public string Link { get; set; }
    }

    public class PaketProgramStreamingMateriView
    {
        public string Nama { get; set; }
        public string Link { get; set; }
        public int? Type { get; set; }
    }
}
