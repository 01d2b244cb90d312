/*
 * Two flat read models. ViewDetailProgram pairs a PaketProgramID with its Nama, Harga,
 * JumlahPendaftar and Total. ViewNilaiRataRata holds an integer Rate for each JadwalUjianID and
 * Sesi.
 */
namespace TELVILIO.Addon.Demo.Model
{
    public class ViewDetailProgram
    {
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Harga { get; set; }
        public int JumlahPendaftar { get; set; }
        public int Total { get; set; }
    }

    public class ViewNilaiRataRata
    {
        public int JadwalUjianID { get; set; }
        public int Sesi { get; set; }
        public int Rate { get; set; }
    }
}
