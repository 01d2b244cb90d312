/*
 * Describes one schedule entry within a purchased package: IDs linking purchase, student and exam
 * schedule, timing (kind, duration, start and end), display texts, the tiers it belongs to,
 * materials, and optional status and token flags. TryoutKuHasilPaketDTO builds on it.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System;
    using System.Collections.Generic;
    using TELVILIO.Addon.Global.Enum;
    using TELVILIO.Manager.Enum;
    using Model;

    public class TryoutKuPaketDTO
    {
        public int TryoutKuPassingID { get; set; }

        public int TryoutKuID { get; set; }

        public int PaketProgramID { get; set; }

        public int PaketProgramDetailID { get; set; }

        public int PaketProgramBeliID { get; set; }

        public int SiswaID { get; set; }

        public int MemberID { get; set; }

        public int JadwalUjianID { get; set; }

        public int JadwalUjianAbsensiID { get; set; }

        public int JenisWaktu { get; set; }

        public string JenisWaktuName { get; set; }

        public string JenisWaktuStyle { get; set; }

        public double Durasi { get; set; }

        public bool? IsFullDay { get; set; }

        public DateTime Tanggal { get; set; }

        public DateTime TanggalSelesai { get; set; }

        public string NamaPaket { get; set; }

        public string Deskripsi { get; set; }

        public string UrlVideo { get; set; }

        /// <summary>
        /// Three independent flags rather than one value, so an entry can be marked for several
        /// tiers at once.
        /// </summary>
        public bool IniGratis { get; set; }

        public bool IniReguler { get; set; }

        public bool IniPremium { get; set; }

        public int JenisPaket { get; set; }

        public string GrupAngkatan { get; set; }

        public string GrupBelajar { get; set; }

        public List<PaketProgramDetailMateri> DataMateri { get; set; }

        public bool IncSummaryPaket { get; set; } = false;

        public string UrlImage { get; set; }

        public int Jenis { get; set; }

        public int Tipe { get; set; }

        public int? JadwalUjianAbsensiStatus { get; set; }
        public string UrlThumbnail { get; set; }

        public bool? HaveToken { get; set; }

        public string Keyword { get; set; }
        public int? JadwalUjianJenis { get; set; }

        /// <summary>
        /// A null JadwalUjianJenis is read as 0 through GetValueOrDefault, so reading never throws
        /// and yields the JenisUjianEnum name for 0.
        /// </summary>
        public string JadwalUjianJenisName => ((JenisUjianEnum) this.JadwalUjianJenis.GetValueOrDefault()).ToString();
    }
}
