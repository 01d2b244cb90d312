/*
 * KantongDTO is one saved answer to a question within an exam schedule and attempt. KantongJsonDto
 * is the reduced form without ids that JadwalUjianAbsensiDTO keeps as a list.
 */
namespace TELVILIO.Manager.Models
{
    public class KantongDTO : BaseDTO
    {
        public int KantongID { get; set; }
        public int JadwalUjianID { get; set; }
        public int SoalID { get; set; }
        public int Jawaban { get; set; }
        public int Nilai { get; set; }
        public string JawabanEsai { get; set; }
        public int? JadwalUJianAbsensiID { get; set; }
        public double? Skor { get; set; }
        public decimal? Durasi { get; set; }
    }

    public class KantongJsonDto
    {
        public int SoalID { get; set; }
        public int Jawaban { get; set; }
        public string JawabanEsai { get; set; }
        /// <summary>
        /// Nilai is nullable here but a plain int in KantongDTO, so a missing value becomes 0 when
        /// copied across.
        /// </summary>
        public int? Nilai { get; set; }
        public double? Skor { get; set; }
        public decimal? Durasi { get; set; }
    }
}
