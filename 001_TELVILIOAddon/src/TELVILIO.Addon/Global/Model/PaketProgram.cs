/*
 * Describes a program package as stored: code, type, status, per-tier flags and prices, feature
 * flags, mentor link, quota and expiry days. PaketProgramView extends it for reading. It adds the
 * child lists (details, videos, streams, bundles, materials, tags), the mentor's name and
 * position, counters, a purchase record, and names derived from Tipe and StatusID.
 * PaketProgramUpdate extends it for writing and carries the child lists in their Update forms, so
 * a package and its children travel in one object.
 */
namespace TELVILIO.Addon.Global.Model
{
    using Dapper.Contrib.Extensions;
    using TELVILIO.Addon.Global.Dtos;
    using TELVILIO.Addon.Global.Enum;
    using System;
    using System.Collections.Generic;

    public class PaketProgram : BaseDTO
    {
        public PaketProgram()
        {
        }

        [Key]
        public int PaketProgramID { get; set; }

        public string Kode { get; set; }

        public string Nama { get; set; }

        public int Tipe { get; set; }

        public string Keterangan { get; set; }

        public string UrlImage { get; set; } // banner dekstop

        public int? StatusID { get; set; }


        // ---- gratis ----
        public bool? PaketGratis { get; set; }

        // ---- reguler ----
        public bool? PaketReguler { get; set; }

        /// <summary>
        /// Each tier keeps a base price and a price as separate non-nullable ints, so a tier with
        /// no price set reads as 0 rather than null.
        /// </summary>
        public int HargaBaseReguler { get; set; }

        public int HargaReguler { get; set; }


        // ---- premium ----

        public bool? PaketPremium { get; set; }

        public int HargaBasePremium { get; set; }

        public int HargaPremium { get; set; }


        // ---- fitur paket ----

        public bool? AdaTryout { get; set; }

        public bool? AdaVideo { get; set; }

        public bool? AdaKelasOnline { get; set; }

        public string UrlDemoVideo { get; set; }

        public string KeteranganLengkap { get; set; }

        public bool? AutoApprovePremium { get; set; }

        public bool? IsRekomendasi { get; set; }

        public bool? IsFavorit { get; set; }

        public string PersiapanKelas { get; set; }

        public int? MentorID { get; set; }

        /// <summary>
        /// Nullable; PaketProgramView carries KuotaReserved beside it as a separate plain int.
        /// </summary>
        public int? Kuota { get; set; }

        public int? ExpiredDays { get; set; }

        public string UrlImageMobile { get; set; }
    }

    public class PaketProgramView : PaketProgram
    {
        public DateTime? TanggalSelesai { get; set; }

        public List<PaketProgramDetailView> DataPaketProgramDetail { get; set; }

        public List<PaketProgramVideoView> DataPaketProgramVideo { get; set; }

        public List<PaketProgramStreamingView> DataPaketProgramStreaming { get; set; }

        public string TipeName
        {
            // Casting to GlobalTipePaketProgramEnum and calling ToString gives the member name, or
            // the number as digits when Tipe matches no member.
            get { return ((GlobalTipePaketProgramEnum)this.Tipe).ToString(); }
        }

        public string StatusName
        {
            // The nullable cast with ?. makes this null, not an empty string, when StatusID is
            // null.
            get { return ((GlobalStatusPaketEnum?)this.StatusID)?.ToString(); }
        }

        public PaketProgramBeliDTO PaketProgramBeli { get; set; }

        public bool HaveUjian { get; set; }

        public bool HaveVideo { get; set; }

        public List<PaketProgramBundlingView> DataBundling{ get; set; }

        public List<TagView> Tags { get; set; }

        public List<PaketProgramMateri> DataMateri { get; set; }

        public string MentorNama { get; set; }

        public string MentorPosisi { get; set; }

        /// <summary>
        /// These totals are plain settable ints and are not counted from the lists above.
        /// </summary>
        public int TotalPertemuan { get; set; }

        public int TotalMateri { get; set; }

        public int TotalVideo { get; set; }

        public PaketProgramSummary PaketSummary { get; set; }

        public int KuotaReserved { get; set; }
    }

    public class PaketProgramUpdate : PaketProgram
    {
        public List<PaketProgramDetailUpdate> DataPaketProgramDetail { get; set; }

        public List<PaketProgramVideoUpdate> DataPaketProgramVideo { get; set; }

        public List<PaketProgramStreamingUpdate> DataPaketProgramStreaming { get; set; }

        public List<PaketProgramBundling> DataBundling { get; set; }

        public List<PaketProgramMateri> DataMateri { get; set; }
    }
}
