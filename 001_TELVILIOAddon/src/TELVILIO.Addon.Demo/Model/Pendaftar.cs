/*
 * Row of one registration: hashed password, confirmation token with its expiry date, status and
 * type, and the key Dapper.Contrib uses.
 */
using System;

namespace TELVILIO.Addon.Demo.Model
{
    public class Pendaftar : BaseDTO
    {
        [Dapper.Contrib.Extensions.Key]
        public int PendaftarID { get; set; }
        public string Nama { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public int? StatusID { get; set; }
        public int? Tipe { get; set; }
    }
}
