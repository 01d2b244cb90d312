/*
 * Carries one student's try-out result for one subject: correct and wrong answers, question count,
 * score, and an optional passing value.
 */
using TELVILIO.Manager.Models;

namespace TELVILIO.API.Controllers.Addons.Pelravik.Models
{
    public class HasilTryoutDTO : BaseDTO
    {
        public int UserID { get; set; }
        public int SiswaID { get; set; }
        public int JadwalUjianID { get; set; }
        public int PaketPelajaranID { get; set; }
        public int PelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        public int Benar { get; set; }
        public int Salah { get; set; }
        public int JumlahSoal { get; set; }
        public double NilaiUTBK { get; set; }
        /// <summary>
        /// Nullable, so a result can exist with no passing value.
        /// </summary>
        public double? Passing { get; set; }
    }
}
