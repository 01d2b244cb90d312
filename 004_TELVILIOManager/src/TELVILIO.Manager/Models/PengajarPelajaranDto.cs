/*
 * Links a teacher to a subject and carries the subject's name for display.
 */
namespace TELVILIO.Manager.Models
{
    public class PengajarPelajaranDto : BaseDTO
    {
        public int PengajarPelajaranID { get; set; }
        public int PengajarID { get; set; }
        public int PelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
    }
}
