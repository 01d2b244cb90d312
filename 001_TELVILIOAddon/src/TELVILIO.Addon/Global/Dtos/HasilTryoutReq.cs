/*
 * Request body naming a tryout schedule and one attendance record within it by integer ID.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    public class HasilTryoutReq
    {
        public int JadwalUjianID { get; set; }
        public int JadwalUjianAbsensiID { get; set; }
    }
}
