/*
 * Holds an integer Rate for one exam schedule and session number.
 */
namespace TELVILIO.Addon.Global.Model
{
    public class ViewNilaiRataRata
    {
        public int JadwalUjianID { get; set; }

        public int Sesi { get; set; }

        public int Rate { get; set; }
    }
}
