/*
 * Sign-up input carrier. TanggalLahir is a string here, not a DateTime as in SiswaDTO, so any date
 * parsing happens outside this type.
 */
namespace TELVILIO.Manager.Models
{
    public class SiswaRegisterDTO
    {
        public string Nama { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
        public string Telepon { get; set; }

        public string AsalSekolah { get; set; }
        public string PendidikanTerakhir { get; set; }
        
        public string NamaAyah { get; set; }
        public string WaAyah { get; set; }
        public string MemberKode { get; set; }
        public string TanggalLahir { get; set; }
        public string Prefix { get; set; }
    }
}
