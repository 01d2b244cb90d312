/*
 * General settings for contact, domain, default password, device limit, try-out URL, app config
 * text and social follower counts. The view form adds a list of bank view records.
 */
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class PengaturanDTO : BaseDTO
    {
        public int PengaturanID { get; set; }
        public string Nama { get; set; }
        public string Telepon { get; set; }
        public string Email { get; set; }
        public string Kota { get; set; }
        public string Alamat { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// DefaultPassword has no JsonIgnore, so it is included whenever this object is serialized.
        /// </summary>
        public string DefaultPassword { get; set; }
        /// <summary>
        /// MaksimalDevice is nullable, so it can be left unset as opposed to set to 0.
        /// </summary>
        public int? MaksimalDevice { get; set; }
        public string UrlTryout { get; set; }
        public string AppConfig { get; set; }

        public int? SubscriberYoutube { get; set; }
        public int? FollowerTwitter { get; set; }
        public int? FollowerInstagram { get; set; }
        public int? FollowerTiktok { get; set; }


    }

    public class PengaturanViewDTO : PengaturanDTO
    {
        public List<PengaturanBankViewDTO> PengaturanBanks { get; set; }
    }
}
