/*
 * Describes one purchased package as shown to a student: IDs, tier and type with derived names,
 * status display fields, price and dates, upgrade targets, mentor and class progress, materials
 * and payment method. Two flags are derived: AllowCancel from StatusID, and IsPaketExpired from
 * ExpiredDays and the inherited CreatedDate.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System;
    using System.Collections.Generic;
    using Enum;
    using TELVILIO.Addon.Global.Model;
    using Model;

    public class TryoutKuDTO : BaseDTO
    {
        public int PaketProgramBeliID { get; set; }
        public int PaketProgramID { get; set; }
        public int TryoutKuID { get; set; }

        public string Nama { get; set; }

        public int Jenis { get; set; }

        public string JenisName => ((GlobalJenisPaketProgramEnum) this.Jenis).ToString();

        public int StatusID { get; set; }

        public string StatusStyle { get; set; }

        public string StatusName { get; set; }
        public string StatusCode { get; set; }

        public int Harga { get; set; }

        public DateTime TanggalSelesai { get; set; }

        public string Keterangan { get; set; }

        public string UrlImage { get; set; }

        public bool IsLock { get; set; } = false;

        public bool ShowRegular { get; set; } = false;

        public int Tipe { get; set; }

        public string TipeName => ((GlobalTipePaketProgramEnum) this.Tipe).ToString();

        public int? UpgradeReguler { get; set; }

        public int? UpgradePremium { get; set; }

        public string Kode { get; set; }

        public int TotalPertemuan { get; set; }

        public int TotalVideo { get; set; }

        public DateTime TanggalMulai { get; set; }

        public int TotalPertemuanSelesai { get; set; }
        public double KelasOnlinePercentage { get; set; }

        public int? MentorId { get; set; }

        public string MentorNama { get; set; }

        public string MentorPosisi { get; set; }

        public string PersiapanKelas { get; set; }

        public List<PaketProgramMateri> DataMateri { get; set; }

        public DateTime? Expired { get; set; }
        /// <summary>
        /// True only for StatusID 1 (WaitingPayment, also named DiTerimaSementara), 4 (Canceled) or
        /// 7 (Expired); a new list is built on each read.
        /// </summary>
        public bool AllowCancel => new List<int>() { (int) GlobalDataStatusEnum.WaitingPayment, (int) GlobalDataStatusEnum.Canceled, (int) GlobalDataStatusEnum.Expired }.Contains(StatusID);

        public int MetodeBayar { get; set; }
        public int TotalTryout { get; set; }

        public int? ExpiredDays { get; set; } = null;
        /// <summary>
        /// False when ExpiredDays is null or 0, without touching CreatedDate. Otherwise CreatedDate
        /// must hold a value and is compared against DateTime.UtcNow. With ExpiredDays 30, a
        /// package created 30.5 days ago is expired, while one created exactly 30 days ago is not.
        /// </summary>
        public bool IsPaketExpired => this.ExpiredDays != null && this.ExpiredDays != 0
                                                              && (DateTime.UtcNow -
                                                                      this.CreatedDate.Value)
                                                                  .TotalDays >
                                                              this.ExpiredDays;
    }
}
