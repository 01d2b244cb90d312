/*
 * Links an email and buyer details such as NIK, domicile and WhatsApp numbers to a
 * PaketProgramBeliID and SiswaID with an integer Harga; the view adds student and paket names plus
 * status id, label and style.
 */
using Dapper;

namespace TELVILIO.Addon.Global.Model
{
    public class PaketProgramBeliEmail : BaseDTO
    {
        [Key]
        public int PaketProgramBeliEmailID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public string Email { get; set; }
        public int SiswaID { get; set; }
        public int Harga { get; set; }

        public string NamaLengkap { get; set; }
        public string NamaPanggilan { get; set; }
        public string NIK { get; set; }
        public string Domisili { get; set; }
        public string NoWhatsapp { get; set; }
        public string NoWhatsappWali { get; set; }
        public string RiwayatPenyakit { get; set; }
        public string KodeUnik { get; set; }
    }

    public class PaketProgramBeliEmailView : PaketProgramBeliEmail
    {
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusStyle { get; set; }
    }
}
