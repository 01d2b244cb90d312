/*
 * Links a package program to one exam schedule. The view adds Jenis and upgrade targets as
 * nullable values, so rows lacking them still map.
 */
using TELVILIO.Addon.Pelravik.Enum;

namespace TELVILIO.Addon.Pelravik.Model
{
    public class PaketProgramDetail : BaseDTO
    {
        [Dapper.Contrib.Extensions.Key]
        public int PaketProgramDetailID { get; set; }
        public int PaketProgramID { get; set; }
        public int JadwalUjianID { get; set; }
    }

    public class PaketProgramDetailView : PaketProgramDetail
    {
        public int? Jenis { get; set; }
        public int? UpgradeReguler { get; set; }
        public int? UpgradePremium { get; set; }

    }

}
