/*
 * Holds passing-grade results for ujian absensi, as a full row and a trimmed view. Each decides
 * IsLulus from its own Nilai and NilaiPassing on every read.
 */
using System;

namespace TELVILIO.Manager.Models
{
    #region DTO
    public class JadwalUjianPassingDTO
    {
        public int ID { get; set; }
        public int MemberId { get; set; }
        public int JadwalUjianID { get; set; }
        public int SiswaID { get; set; }
        public int JadwalUjianAbsensiID { get; set; }
        public int PassingID { get; set; }
        public int PassingDetailID { get; set; }
        public double Nilai { get; set; }
        public double? NilaiPassing { get; set; }
        public int? Ranking { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string NamaUniversitas { get; set; }
        public string Jurusan { get; set; }
        /// <summary>
        /// The lifted comparison returns false when NilaiPassing is null, and a score equal to the
        /// threshold passes: 580 against 580 gives true, and 579 gives false.
        /// </summary>
        public bool IsLulus
        {
            get
            {
                return this.Nilai >= this.NilaiPassing;
            }
        }
    }
    #endregion

    #region View
    public class JadwalUjianPassingView
    {
        public int ID { get; set; }
        public double Nilai { get; set; }
        public double? NilaiPassing { get; set; }
        public string NamaUniversitas { get; set; }
        public string Jurusan { get; set; }
        public int Ranking { get; set; }
        public int Total { get; set; }
        /// <summary>
        /// Follows the same rule as JadwalUjianPassingDTO.IsLulus.
        /// </summary>
        public bool IsLulus
        {
            get
            {
                return this.Nilai >= this.NilaiPassing;
            }
        }
    }

    #endregion
}
