/*
 * Holds one PengaturanBank record with BankID, NomorRekening, AtasNama and UrlImage, linked to
 * Pengaturan through PengaturanID and the virtual Pengaturan property.
 */
using System;

namespace TELVILIO.Database
{
    public partial class PengaturanBank
    {
        public int PengaturanBankID { get; set; }
        /// <summary>
        /// PengaturanID is nullable, so a row may have no parent Pengaturan, while BankID is a
        /// required int.
        /// </summary>
        public Nullable<int> PengaturanID { get; set; }
        public int BankID { get; set; }
        public string NomorRekening { get; set; }
        public string AtasNama { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public string UrlImage { get; set; }
        public virtual Pengaturan Pengaturan { get; set; }
    }
}
