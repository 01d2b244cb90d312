/*
 * Flat row pairing a SiswaID and NamaSiswa with a NamaPaket, an integer Nilai and a JadwalUjianID.
 */
namespace TELVILIO.Addon.Demo.Model
{
    public class TempTryoutKuHasilPaket
    {
        public int SiswaID { get; set; }
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        public int Nilai { get; set; }
        public int JadwalUjianID { get; set; }
    }
}
