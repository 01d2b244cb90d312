/*
 * Describes one Pelajaran inside a Paket, with timing, scoring and audio fields, plus the
 * SoalUjianDTO items in DataSoal, which starts as an empty list.
 */
using TELVILIO.Manager.Enum;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class PaketPelajaranDTO : BaseDTO
    {
        public int PaketPelajaranID { get; set; }
        public int PaketID { get; set; }
        public int PelajaranID { get; set; }
        public int? ReferenceID { get; set; }
        public int? Seq { get; set; }
        public double? Durasi { get; set; }
        public double? Istirahat { get; set; }
        public int? TipeSkor { get; set; }

        /// <summary>
        /// Derived on each read from TipeSkor through TipeSkorEnum. It is null when TipeSkor is
        /// null, the member name when the value is defined, and otherwise the number as text; for
        /// example, a TipeSkor of 42 with no such member gives "42".
        /// </summary>
        public string TipeSkorNama
        {
            get
            {
                return TipeSkor.HasValue ? ((TipeSkorEnum)TipeSkor.Value).ToString() : null;
            }
        }

        public string KodePelajaran { get; set; }
        public string NamaPelajaran { get; set; }
        public string NamaPaket { get; set; }
        public string DeskripsiPaket { get; set; }
        public int JumlahSoal { get; set; }
        public double? Passing { get; set; }
        public string IndukPertanyaan { get; set; }
        public string FileAudio { get; set; }
        public string FileAudioNama { get; set; }
        public int? Jenis { get; set; }


        public List<SoalUjianDTO> DataSoal { get; set; } = new List<SoalUjianDTO>();

    }

}
