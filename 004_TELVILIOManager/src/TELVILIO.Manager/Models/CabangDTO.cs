/*
 * Plain property bag for a Cabang row, carrying its own CabangID plus the linked UserID and that
 * user's UserName.
 */
namespace TELVILIO.Manager.Models
{
    public class CabangDTO : BaseDTO
    {
        public int CabangID { get; set; }
        public int UserID { get; set; }
        public string Nama { get; set; }
        public string Alamat { get; set; }
        public string Kota { get; set; }
        public string Telepon { get; set; }

        public string UserName { get; set; }
    }
}
