/*
 * Request filters for TKA certificates; attendance ID, package ID and session are each optional.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    public class SertifikatTkaRequest
    {
        public int? JadwalUjianAbsensiID { get; set; }
        public int? PaketProgramID { get; set; }
        public int? Sesi { get; set; }
    }
}
