/*
 * Holds one Pengaturan record: contact text, configuration values such as DefaultPassword,
 * MaksimalDevice and AppConfig, BNI fields, nullable int Follower and Subscriber fields, and a
 * PengaturanBanks collection the constructor starts empty.
 */
using System;
using System.Collections.Generic;

namespace TELVILIO.Database
{
    public partial class Pengaturan
    {
        public Pengaturan()
        {
            this.PengaturanBanks = new HashSet<PengaturanBank>();
        }

        public int PengaturanID { get; set; }
        public string Nama { get; set; }
        public string Telepon { get; set; }
        public string Email { get; set; }
        public string Kota { get; set; }
        public string Alamat { get; set; }
        public string Domain { get; set; }
        public Nullable<int> MemberID { get; set; }
        /// <summary>
        /// CekTipeSiswa is Nullable&lt;bool&gt;, so it has three states, true, false and null, and
        /// code testing it must decide how null behaves.
        /// </summary>
        public Nullable<bool> CekTipeSiswa { get; set; }
        public string DefaultPassword { get; set; }
        public Nullable<int> MaksimalDevice { get; set; }
        public string UrlTryout { get; set; }
        public string AppConfig { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        /// <summary>
        /// BNIPrefix, BNIClientID and BNISecretKey repeat three property names found on Member; the
        /// two classes store them independently.
        /// </summary>
        public string BNIPrefix { get; set; }
        public string BNIClientID { get; set; }
        public string BNISecretKey { get; set; }
        public Nullable<int> FollowerTwitter { get; set; }
        public Nullable<int> FollowerInstagram { get; set; }
        public Nullable<int> FollowerTiktok { get; set; }
        public Nullable<int> SubscriberYoutube { get; set; }
        public virtual ICollection<PengaturanBank> PengaturanBanks { get; set; }
    }
}
