/*
 * Summary of one package program: its price, number of registrants and a total.
 */
namespace TELVILIO.Addon.Pelravik.Model
{
    public class ViewDetailProgram
    {
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Harga { get; set; }
        public int JumlahPendaftar { get; set; }
        public int Total { get; set; }
    }
}
