/*
 * Links a package to an exam schedule at position Seq, with an optional reset allowance. The view
 * adds the exam's name and dates, tier, upgrade values, status and an attendance ID.
 */
using System;

namespace TELVILIO.Addon.Obsato.Model
{
    public class PaketProgramDetail : BaseDTO
    {
        /// <summary>
        /// Uses Dapper.Key here, whereas some other models in this namespace use Dapper.Contrib's
        /// Key attribute.
        /// </summary>
        [Dapper.Key]
        public int PaketProgramDetailID { get; set; }
        public int PaketProgramID { get; set; }
        public int JadwalUjianID { get; set; }
        public int Seq { get; set; }
        public int? TotalBolehReset { get; set; }
    }

    public class PaketProgramDetailView : PaketProgramDetail
    {
        public int? Jenis { get; set; }
        public int? UpgradeReguler { get; set; }
        public int? UpgradePremium { get; set; }
        public string PaketNama { get; set; }
        public DateTime TanggalMulai { get; set; }
        public DateTime TanggalSelesai { get; set; }
        public int? JadwalUjianAbsensiID { get; set; }
        public int? StatusID { get; set; }
        public string StatusName { get; set; }
        public int Tipe { get; set; }
    }
}
