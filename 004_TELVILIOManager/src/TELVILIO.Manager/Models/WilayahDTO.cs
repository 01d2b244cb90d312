/*
 * Wilayah row with its Kode, the KodeProvinsi, KodeKabupaten and KodeKecamatan codes, a byte
 * Jenis, and a separate JenisNama text.
 */
namespace TELVILIO.Manager.Models
{
    public class WilayahDTO
    {
        public int WilayahID { get; set; }
        public string Kode { get; set; }
        public string Nama { get; set; }
        public byte Jenis { get; set; }
        public string KodeProvinsi { get; set; }
        public string KodeKabupaten { get; set; }
        public string KodeKecamatan { get; set; }

        public string JenisNama { get; set; }
    }
}
