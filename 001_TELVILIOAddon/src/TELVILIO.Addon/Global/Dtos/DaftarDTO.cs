/*
 * Carries registration data. DaftarDTO holds personal, contact and school fields with region ids,
 * and PendaftarDTO adds an id, a Token and an ExpiredDate.
 */
using System;

namespace TELVILIO.Addon.Global.Dtos
{
    public class DaftarDTO
    {
        public string Nama { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int Tipe { get; set; }
        public int MemberID { get; set; }
        public string MemberKode { get; set; }
        public string Telepon { get; set; }
        public DateTime? TanggalLahir { get; set; }
        public string NamaAyah { get; set; }
        public string WaAyah { get; set; }

        public string Prefix { get; set; }

        public string PendidikanTerakhir { get; set; }
        public string AsalSekolah { get; set; }

        public bool UseWhatsappNumber { get; set; }

        public int? ProvinsiID { get; set; }
        public int? KabupatenID { get; set; }
    }

    /// <summary>
    /// Inherits every DaftarDTO field, so code that takes a DaftarDTO also accepts this type.
    /// </summary>
    public class PendaftarDTO : DaftarDTO
    {
        public int PendaftarID { get; set; }

        public string Token { get; set; }
        /// <summary>
        /// Nullable, so a record can carry a Token without any expiry set.
        /// </summary>
        public DateTime? ExpiredDate { get; set; }
    }
}
