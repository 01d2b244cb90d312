/*
 * Data shapes for attendance tokens: a base holding the token, its expiry and the user, member,
 * student, type and streaming-schedule keys; a view shape that adds identity, audit and status
 * fields; and a create shape whose audit fields stay out of JSON.
 */
using Newtonsoft.Json;
using System;

namespace TELVILIO.Manager.Models
{
    public class AbsensiTokenDTO
    {
        public int? SiswaID { get; set; }
        public int UserID { get; set; }
        public int? MemberID { get; set; }
        public string Token { get; set; }
        public DateTime ExpiredDate { get; set; }
        public int? TypeID { get; set; }
        public int? JadwalStreamingID { get; set; }
    }

    public class AbsensiTokenViewDTO : AbsensiTokenDTO
    {
        public int Id { get; set; }
        public string Nama { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string KelasNama { get; set; }
        public DateTime? UsedDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        public bool IsExpired { get; set; }
        public bool IsUsed { get; set; }
    }

    public class AbsensiTokenCreateDTO : AbsensiTokenDTO
    {
        /// <summary>
        /// Newtonsoft.Json skips these two properties in both directions, so a request body cannot
        /// supply them and code has to fill them.
        /// </summary>
        [JsonIgnore]
        public DateTime? CreatedDate { get; set; }
        [JsonIgnore]
        public int? CreatedBy { get; set; }
    }
}
