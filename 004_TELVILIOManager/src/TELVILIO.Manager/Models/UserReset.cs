/*
 * Password-reset shapes. UserResetPassDTO holds the user, contact details, token, expiry and
 * status, and can be flagged to use WhatsApp. The response hides email, message, phone and
 * messaging token from JSON and exposes only the remaining time, the encrypted email and the
 * validity flag.
 */
using System;
using Newtonsoft.Json;

namespace TELVILIO.Manager.Models
{
    public class UserResetPassDTO : BaseDTO
    {
        public int UserResetPassID { get; set; }
        public string Username { get; set; }
        public string Nama { get; set; }
        public string MemberCode { get; set; }
        public string Email { get; set; }
        public string NomorHP { get; set; }
        public string Token { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public int? StatusID { get; set; }
        public string Url { get; set; }

        public bool? UseWhatsapp { get; set; }
    }

    public class UserResetPassResponseDTO
    {
        public double? SisaDetik { get; set; }
        public double? SisaMenit { get; set; }
        /// <summary>
        /// These JsonIgnore fields stay available to code that builds the response, but they never
        /// appear in serialized output.
        /// </summary>
        [JsonIgnore]
        public string Email { get; set; }
        [JsonIgnore]
        public string Message { get; set; }
        public string EmailEncrypt { get; set; }
        public bool IsValid { get; set; }

        [JsonIgnore]
        public string NomorHP { get; set; }
        [JsonIgnore]
        public string WaBlasToken { get; set; }
    }
}
