/*
 * Extends the list request with filter values; the nullable flags TanpaPaketKu and IsRekomendasi
 * can be left unset, while the plain bool flags default to false.
 */
using TELVILIO.Common.Models;

namespace TELVILIO.Addon.Global.Model
{
    public class ApiRequestCustom : ApiRequestList
    {
        public int Tipe { get; set; }

        public bool? TanpaPaketKu { get; set; }

        public bool? IsRekomendasi { get; set; }

        public bool HasTryout { get; set; }

        public bool HasVideo { get; set; }

        public bool HasKelasOnline { get; set; }

        public bool HanyaPaketKu { get; set; }
        public string Unique { get; set; }
        public int? ExcludeId { get; set; }
    }
}
