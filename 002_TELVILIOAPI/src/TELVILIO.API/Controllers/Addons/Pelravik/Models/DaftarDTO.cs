/*
 * Data shapes for registration: sign-up fields, a registrant record that adds an ID, a token and
 * an optional expiry date, and four registrant counts for a dashboard.
 */
using System;

namespace TELVILIO.API.Controllers.Addons.Pelravik.Models
{
    public class DaftarDTO
    {
        public string Nama { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Tipe { get; set; }
    }

    public class PendaftarDTO : DaftarDTO
    {
        public int PendaftarID { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Nullable, so a registrant can be returned with no expiry date.
        /// </summary>
        public DateTime? ExpiredDate { get; set; }
    }

    public class DashboardPelravikDTO
    {
        public int PendaftarSemua { get; set; }
        public int PendaftarBulanIni { get; set; }
        public int PendaftarHariIni { get; set; }
        public int PendaftarOnCheck { get; set; }
    }
}
