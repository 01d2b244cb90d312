/*
 * Silabus row with nullable PelajaranID and KelasID, plus the names and Kode of the linked Kelas
 * and Pelajaran.
 */
namespace TELVILIO.Manager.Models
{
    public class SilabusDTO : BaseDTO
    {
        public int SilabusID { get; set; }
        public int? PelajaranID { get; set; }
        public int? KelasID { get; set; }
        public string Nama { get; set; }
        public string Keterangan { get; set; }

        public string NamaKelas { get; set; }
        public string NamaPelajaran { get; set; }
        public string KodePelajaran { get; set; }
    }
}
