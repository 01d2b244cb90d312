/*
 * Pelajaran data carrier; StatusID and NilaiPassing are nullable, so missing values stay null.
 */
namespace TELVILIO.Manager.Models
{
    public class PelajaranDTO : BaseDTO
    {
        public int PelajaranID { get; set; }
        public string Kode { get; set; }
        public string Nama { get; set; }
        public int? StatusID { get; set; }

        public double? NilaiPassing { get; set; }
    }
}
