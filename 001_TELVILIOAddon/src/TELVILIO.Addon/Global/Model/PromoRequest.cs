/*
 * List request for promos that adds optional kind, status, member, code and reference fields to
 * the common list request.
 */
namespace TELVILIO.Addon.Global.Model
{
    using TELVILIO.Common.Models;

    public class PromoRequest : ApiRequestList
    {
        public int? Jenis { get; set; }

        public int? StatusID { get; set; }

        public int? MemberID { get; set; }

        public string Kode { get; set; }

        public string Referensi { get; set; }
    }
}
