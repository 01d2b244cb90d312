/*
 * Data shapes for a package purchase and for the university and major choices attached to that
 * purchase.
 */
using TELVILIO.Addon.Pelravik.Enum;
using TELVILIO.Manager.Models;

namespace TELVILIO.API.Controllers.Addons.Pelravik.Models
{
    public class PaketProgramBeliDTO : BaseDTO
    {
        public int PaketProgramID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public int Harga { get; set; }
        public int StatusID { get; set; }
        public int SiswaID { get; set; }
        public int Jenis { get; set; }
        public string JenisName
        {
            // Casts the stored integer to the enum for display; a value with no matching member
            // comes out as its digits, e.g. 7 becomes "7".
            get { return ((PelravikJenisPaketProgramEnum)Jenis).ToString(); }
        }
        public string Nama { get; set; }
    }

    public class PaketProgramBeliPassingDTO : BaseDTO
    {
        public int PaketProgramBeliID { get; set; }
        public int PaketProgramDetailID { get; set; }
        public int PassingID { get; set; }
        public string NamaUniversitas { get; set; }
        public int PassingDetailID { get; set; }
        public string Jurusan { get; set; }
    }
}
