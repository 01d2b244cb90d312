/*
 * Summarizes one package program: name, price, registrant count, a long Total, and the integer
 * AdaKelasOnline, AdaVideo and AdaTryout fields.
 */
namespace TELVILIO.Addon.Global.Model
{
    public class ViewDetailProgram
    {
        public int PaketProgramID { get; set; }

        public string Nama { get; set; }

        public int Harga { get; set; }

        public int JumlahPendaftar { get; set; }

        public long Total { get; set; }

        public int AdaKelasOnline { get; set; }

        public int AdaVideo { get; set; }

        public int AdaTryout { get; set; }
    }
}
