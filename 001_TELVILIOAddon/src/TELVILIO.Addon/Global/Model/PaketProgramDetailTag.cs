/*
 * Links a TagID to a PaketProgramDetailID; it does not extend BaseDTO and declares only its own
 * creation fields.
 */
using Dapper;

namespace TELVILIO.Addon.Global.Model
{
    public class PaketProgramDetailTag
    {
        [Key]
        public int PaketProgramDetailTagID { get; set; }
        public int PaketProgramDetailID { get; set; }
        public int TagID { get; set; }

        public System.DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
    }
}
