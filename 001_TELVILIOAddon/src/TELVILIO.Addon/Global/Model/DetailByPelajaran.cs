/*
 * One subject's score for a student in one JadwalUjian, with Benar and Salah counts beside
 * NilaiUTBK.
 */
namespace TELVILIO.Addon.Global.Model
{
    public class DetailNilaiDto
    {
        public long SiswaID { get; set; }
        public int PelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        public double NilaiUTBK { get; set; }
        public int Benar { get; set; }
        public int Salah { get; set; }
        public long JadwalUjianID { get; set; }
    }
}
