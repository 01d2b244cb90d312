/*
 * Plain class holding one int Rate alongside a JadwalUjianID and a Sesi number.
 */
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using System.Net.Http;

namespace TELVILIO.Addon.Priteno.Model
{
    public class ViewNilaiRataRata
    {
        public int JadwalUjianID { get; set; }
        public int Sesi { get; set; }
        public int Rate { get; set; }
    }
}
