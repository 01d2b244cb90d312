/*
 * A feedback entry from a student, with a subject, text, and the student's name and class for
 * display.
 */
namespace TELVILIO.Manager.Models
{
    public class KritikSaranDTO : BaseDTO
    {
        public int KritikSaranID { get; set; }
        public int SiswaID { get; set; }
        public string Subject { get; set; }
        public string Keterangan { get; set; }
        public string NamaSiswa { get; set; }
        public string NamaKelasSesi { get; set; }
    }
}
