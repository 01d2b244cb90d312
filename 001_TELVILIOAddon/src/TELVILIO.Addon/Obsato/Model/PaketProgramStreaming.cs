/*
 * Links a package to a streaming schedule. The view derives countdowns and a status from
 * DateTime.UtcNow on every read, so repeated reads can differ.
 */
using System;
using TELVILIO.Common.Extension;

namespace TELVILIO.Addon.Obsato.Model
{
    public class PaketProgramStreaming : BaseDTO
    {
        [Dapper.Key]
        public int PaketProgramStreamingID { get; set; }

        public int PaketProgramID { get; set; }

        public int JadwalStreamingID { get; set; }

        public int Seq { get; set; }

        public string UrlThumbnail { get; set; }
        public string Deskripsi { get; set; }
    }

    public class PaketProgramStreamingView : PaketProgramStreaming
    {
        public string Judul { get; set; }
        public DateTime TanggalMulai { get; set; }
        public DateTime TanggalSelesai { get; set; }
        public string MulaiString { get { return TanggalMulai.GetWib(); } }
        public string SelesaiString { get { return TanggalSelesai.GetWib(); } }
        public string Link { get; set; }
        /// <summary>
        /// Math.Round defaults to banker's rounding: 36 hours left gives 1.5 days, rounded to 2,
        /// and 60 hours gives 2.5, also rounded to 2. The value goes negative once the start has
        /// passed.
        /// </summary>
        public double SisaHari { get { return Math.Round((TanggalMulai - DateTime.UtcNow).TotalDays); } }
        public double SisaMenit { get { return (TanggalMulai - DateTime.UtcNow).TotalMinutes; } }
        public string StatusName { get; set; }
        /// <summary>
        /// Returns 1 before the start, 2 between start and end, and 3 after the end. It returns 0
        /// only when the current time equals TanggalMulai or TanggalSelesai exactly.
        /// </summary>
        public int StatusID
        {
            get
            {
                DateTime currentTime = DateTime.UtcNow;

                if (currentTime < TanggalMulai) return 1;

                if (currentTime > TanggalMulai && currentTime < TanggalSelesai) return 2;

                if (currentTime > TanggalSelesai) return 3;

                return 0;
            }
        }
    }
}
