/*
 * Bank account settings under a PengaturanID. The view subclass adds a bank name derived from
 * BankID.
 */
using TELVILIO.Common.Models;
using TELVILIO.Manager.Enum;

namespace TELVILIO.Manager.Models
{
    public class PengaturanBankDTO : BaseDTO
    {
        public int PengaturanID { get; set; }
        public int PengaturanBankID { get; set; }
        public int BankID { get; set; }
        public string Nama { get; set; }
        public string NomorRekening { get; set; }
        public string AtasNama { get; set; }
        public string UrlImage { get; set; }
    }

    public class PengaturanBankViewDTO : PengaturanBankDTO
    {
        /// <summary>
        /// Casts BankID to BankEnum and returns the member name. An id with no matching member
        /// comes back as its number in text.
        /// </summary>
        public string BankNama
        {
            get
            {
                return ((BankEnum)BankID).ToString();
            }
        }
    }
}
