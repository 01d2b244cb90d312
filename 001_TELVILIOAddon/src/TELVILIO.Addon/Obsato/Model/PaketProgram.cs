/*
 * Package entity with availability flags and prices for the regular and premium tiers. The view
 * adds display names and related exam, video and streaming lists, and the update shape carries
 * child entity rows. The name properties cast stored ints to enums, so an int with no matching
 * member renders as its digits; for example, Tipe 99 gives "99".
 */
using TELVILIO.Addon.Obsato.Dtos;
using TELVILIO.Addon.Obsato.Enum;
using TELVILIO.Manager.Models;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using DC = Dapper.Contrib.Extensions;

namespace TELVILIO.Addon.Obsato.Model
{
    public class PaketProgram : BaseDTO
    {
        [DC.Key]
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Tipe { get; set; }
        public string Keterangan { get; set; }
        public string UrlImage { get; set; }
        public int? StatusID { get; set; }

        public bool? PaketGratis { get; set; }

        public bool? PaketReguler { get; set; }
        /// <summary>
        /// BeliManager uses HargaReguler for Regular grants and HargaPremium for every Jenis other
        /// than Gratis or Regular.
        /// </summary>
        public int HargaReguler { get; set; }

        public bool? PaketPremium { get; set; }
        public int HargaPremium { get; set; }

        public bool? AdaTryout { get; set; }
        public bool? AdaVideo { get; set; }
        public bool? AdaKelasOnline { get; set; }

        public string UrlDemoVideo { get; set; }
        public string KeteranganLengkap { get; set; }


    }

    public class PaketProgramView : PaketProgram
    {
        public DateTime? TanggalSelesai { get; set; }

        public string TipeName { get { return ((ObsatoTipePaketProgramEnum)Tipe).ToString(); } }
        /// <summary>
        /// Returns null when StatusID is null, through the nullable cast and the ?. operator.
        /// </summary>
        public string StatusName { get { return ((ObsatoStatusPaketEnum?)StatusID)?.ToString(); } }
        public List<PaketProgramDetailView> DataPaketProgramDetail { get; set; }
        public List<PaketProgramVideo> DataPaketProgramVideo { get; set; }
        public List<PaketProgramStreamingView> DataPaketProgramStreaming { get; set; }

        public PaketProgramBeliDTO PaketProgramBeli { get; set; }

        public bool HaveUjian { get; set; }

        public bool HaveVideo { get; set; }

    }

    public class PaketProgramUpdate : PaketProgram
    {
        /// <summary>
        /// Unlike the view, these lists hold plain entity types.
        /// </summary>
        public List<PaketProgramDetail> DataPaketProgramDetail { get; set; }
        public List<PaketProgramVideo> DataPaketProgramVideo { get; set; }
        public List<PaketProgramStreaming> DataPaketProgramStreaming { get; set; }
    }
}
