/*
 * Models a live stream placed in a package, with ordering, tier flags and group fields.
 * PaketProgramStreamingView adds the stream's title, start and end. From DateTime.UtcNow on every
 * read, it computes formatted times, a countdown and a status.
 */
using Dapper;
using TELVILIO.Common.Extension;
using System;
using System.Collections.Generic;

namespace TELVILIO.Addon.Global.Model
{
    public class PaketProgramStreaming : BaseDTO
    {
        [Key]
        public int PaketProgramStreamingID { get; set; }
        public int PaketProgramID { get; set; }
        public int JadwalStreamingID { get; set; }

        public int Seq { get; set; }
        public string UrlThumbnail { get; set; }
        public string Deskripsi { get; set; }
        public bool IniGratis { get; set; }
        public bool IniReguler { get; set; }
        public bool IniPremium { get; set; }

        public string GrupAngkatan { get; set; }
        public string GrupBelajar { get; set; }
    }

    public class PaketProgramStreamingView : PaketProgramStreaming
    {
        public string Judul { get; set; }
        public DateTime TanggalMulai { get; set; }
        public DateTime TanggalSelesai { get; set; }
        public string MulaiString => DateTimeExtension.GetWib(TanggalMulai);
        public string SelesaiString => DateTimeExtension.GetWib(TanggalSelesai);
        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 days left gives 2 and 3.5 gives 4;
        /// the value turns negative once the start has passed.
        /// </summary>
        public double SisaHari => Math.Round((TanggalMulai - DateTime.UtcNow).TotalDays);
        /// <summary>
        /// Hours and minutes are left unrounded, and each property reads the clock on its own, so
        /// two reads in a row can differ slightly.
        /// </summary>
        public double SisaJam => (TanggalMulai - DateTime.UtcNow).TotalHours;
        public double SisaMenit => (TanggalMulai - DateTime.UtcNow).TotalMinutes;
        public List<PaketProgramStreamingMateri> DataMateri { get; set; }

        public string StatusName { get; set; }
        /// <summary>
        /// Returns 1 before the start, 2 between start and end, and 3 after the end. When now
        /// equals either bound exactly, it returns 0. DateTime comparison ignores Kind, so the
        /// dates are treated as UTC.
        /// </summary>
        public int StatusID
        {
            get
            {
                var now = DateTime.UtcNow;
                if (now < TanggalMulai) return 1;
                if (now > TanggalMulai && now < TanggalSelesai) return 2;
                if (now > TanggalSelesai) return 3;
                return 0;
            }
        }

        public bool? NeedAbsensi { get; set; }
        public bool? IsPresent { get; set; }
    }
}
