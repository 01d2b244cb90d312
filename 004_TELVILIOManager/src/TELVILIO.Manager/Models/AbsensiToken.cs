/*
 * Holds the JSON shapes for generating an Absensi token, using one, and listing the tokens
 * generated.
 */
using System;

namespace TELVILIO.Manager.Models
{
    public class AbsensiTokenGenerateDTO
    {
        /// <summary>
        /// TypeID is nullable here but not in AbsensiTokenUseDTO, where a body without it binds to
        /// 0.
        /// </summary>
        public int? TypeID { get; set; }
        public int? JadwalStreamingID { get; set; }
    }

    public class AbsensiTokenUseDTO
    {
        public string Token { get; set; }
        public int TypeID { get; set; }
    }
    public class AbsensiTokenGenerateResponse
    {
        public int Id { get; set; }
        public string SiswaNama { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string KelasNama { get; set; }
        public DateTime? UsedDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        /// <summary>
        /// IsExpired and IsUsed are plain flags with no link to UsedDate, so whatever builds the
        /// response must set them.
        /// </summary>
        public bool IsExpired { get; set; }
        public bool IsUsed { get; set; }
    }
}
