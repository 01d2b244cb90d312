/*
 * A member's settings, including SMTP login, messaging tokens and payment-provider client ids,
 * billers and secret keys. Every one of these is a plain string property with no JsonIgnore, so
 * serializing this object writes them all out.
 */
namespace TELVILIO.Manager.Models
{
    public class MemberDTO : BaseDTO
    {
        public int MemberID { get; set; }
        public string Kode { get; set; }
        public string Nama { get; set; }
        public string EmailSMTP { get; set; }
        public string EmailUsername { get; set; }
        public string EmailPassword { get; set; }
        public string WhatsappNomor { get; set; }
        public string TelegramBotToken { get; set; }
        public string MidtransToken { get; set; }
        public string BNIPrefix { get; set; }
        public string BNIClientID { get; set; }
        public string BNISecretKey { get; set; }
        public string BSIBiller { get; set; }
        public string BSISecretKey { get; set; }
        public string MandiriBiller { get; set; }
        public string MandiriSecretKey { get; set; }
        public string WaBlasToken { get; set; }
    }
}
