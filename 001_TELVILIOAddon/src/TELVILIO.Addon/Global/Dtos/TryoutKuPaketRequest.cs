/*
 * List request built on ApiRequestList, narrowed by an optional schedule ID and an optional
 * package ID.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using TELVILIO.Common.Models;

    public class TryoutKuPaketRequest : ApiRequestList
    {
        public int? JadwalUjianID { get; set; }

        public int? TryoutKuID { get; set; }
    }
}
