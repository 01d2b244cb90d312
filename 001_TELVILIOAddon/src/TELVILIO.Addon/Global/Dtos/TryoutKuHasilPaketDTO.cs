/*
 * Extends a tryout schedule row with one student's result: score, up to two university and major
 * targets with their passing grades and outcomes, rankings and participant counts by package and
 * by interest, upgrade offers, component scores and optional detail lists. TryoutPaketDto is a
 * separate, smaller row holding a package's status and two rankings for one student.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System.Collections.Generic;
    using TELVILIO.Addon.Global.Enum;
    using TELVILIO.Manager.Models;
    using Model;

    public class TryoutKuHasilPaketDTO : TryoutKuPaketDTO
    {
        public double Nilai { get; set; }

        public string NamaUniversitas { get; set; }

        public string Jurusan { get; set; }

        public double NilaiPassing { get; set; }

        public string HasilStatus { get; set; }

        public string NamaUniversitas2 { get; set; }

        public string Jurusan2 { get; set; }

        public double NilaiPassing2 { get; set; }

        public string HasilStatus2 { get; set; }

        public int RankingFromPaket { get; set; }

        public int RankingFromMinat { get; set; }

        public int PesertaFromPaket { get; set; }

        public int PesertaFromMinat { get; set; }

        public int PassingID { get; set; }

        public int PaketID { get; set; }

        public int PassingDetailID { get; set; }

        public int Tipe { get; set; }

        /// <summary>
        /// Casts Tipe to GlobalTipePaketProgramEnum, so 3 gives "UTBKNonIRT". This Tipe hides the
        /// one inherited from TryoutKuPaketDTO, so a reference typed as the base class reads and
        /// writes the other property.
        /// </summary>
        public string TipeName => ((GlobalTipePaketProgramEnum) this.Tipe).ToString();

        public bool ShowRank { get; set; } = false;

        public int? UpgradeReguler { get; set; }

        public int? UpgradePremium { get; set; }

        public PaketProgramView UpgradeRegulerPaket { get; set; } = null;

        public PaketProgramView UpgradePremiumPaket { get; set; } = null;

        public int JenisUjianId { get; set; }

        public string JenisUjianName { get; set; }

        public double NilaiTkd { get; set; }

        public double NilaiAkhlak { get; set; }

        public double NilaiWawasanKebangsaan { get; set; }

        public double Nilai1 { get; set; }
        public double Nilai2 { get; set; }

        /// <summary>
        /// Both detail lists start empty, not null; IncDetailHasil below is a separate flag, and
        /// nothing here fills the lists from it.
        /// </summary>
        public List<HasilTryoutDTO> DetailHasil { get; set; } = new List<HasilTryoutDTO>();

        public List<JadwalUjianPassingView> DetailPassing { get; set; } = new List<JadwalUjianPassingView>();

        public int? Sequence { get; set; }

        public bool IncDetailHasil { get; set; } = false;
        public double? PersentaseBenar { get; set; }
    }

    public class TryoutPaketDto
    {
        public int PaketID { get; set; }

        public int SiswaID { get; set; }

        public int StatusID { get; set; }

        public string Nama { get; set; }

        public int RankingPaket { get; set; }

        public int RankingJadwal { get; set; }
    }
}
