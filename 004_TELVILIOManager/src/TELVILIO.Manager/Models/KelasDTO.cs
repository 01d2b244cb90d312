/*
 * Property bag holding a Kelas ID with its Kode and Nama.
 */
namespace TELVILIO.Manager.Models
{
    public class KelasDTO : BaseDTO
    {
        public int KelasID { get; set; }
        public string Kode { get; set; }
        public string Nama { get; set; }
    }
}
