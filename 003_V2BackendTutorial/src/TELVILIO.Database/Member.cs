/*
 * Holds one Member record: text settings for email, messaging and payment providers, nullable
 * audit fields, and a MemberTelegrams collection the constructor sets to an empty HashSet.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Member
    {
        public Member()
        {
            this.MemberTelegrams = new HashSet<MemberTelegram>();
        }

        public int MemberID { get; set; }
        public string Kode { get; set; }
        public string Nama { get; set; }
        /// <summary>
        /// EmailSMTP, EmailUsername, EmailPassword and EmailPort are separate properties; EmailPort
        /// is Nullable&lt;int&gt;, so it can be null while the other three hold text.
        /// </summary>
        public string EmailSMTP { get; set; }
        public string EmailUsername { get; set; }
        public string EmailPassword { get; set; }
        public string WhatsappNomor { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public string MidtransToken { get; set; }
        public string TelegramBotToken { get; set; }
        public Nullable<int> Jenis { get; set; }
        public Nullable<int> EmailPort { get; set; }
        public string BNIPrefix { get; set; }
        public string BNIClientID { get; set; }
        public string BNISecretKey { get; set; }
        public string BSIBiller { get; set; }
        public string BSISecretKey { get; set; }
        public string MandiriBiller { get; set; }
        public string MandiriSecretKey { get; set; }
        public string WaBlasToken { get; set; }
        /// <summary>
        /// The setter is public, so code can replace the collection after construction, including
        /// with null.
        /// </summary>
        public virtual ICollection<MemberTelegram> MemberTelegrams { get; set; }
    }
}
