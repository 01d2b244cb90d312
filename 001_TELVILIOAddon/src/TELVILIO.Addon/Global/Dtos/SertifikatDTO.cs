/*
 * Builds the printed values of a score certificate from three section scores, a month, a year and
 * a sequence number. NilaiTotal and NomorSertifikat are computed on each read, and NomorSertifikat
 * reads MonthRomawi, which can change Month.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System;

    public class SertifikatDTO
    {
        public string SiswaNama { get; set; }

        /// <summary>
        /// Averages the three scores, rounds to a whole number, then raises any even result by one,
        /// so the total is always odd: 500, 520, 540 average 520 and give 521; 500, 500, 501
        /// average 500.33, round to 500 and give 501.
        /// </summary>
        public double NilaiTotal
        {
            get
            {
                // A sum of ints divided by 3 ends in .0, .33 or .67, never .5, so Math.Round's
                // midpoint mode never affects the result.
                var nilai = Math.Round((this.NilaiListening + this.NilaiStructure + this.NilaiReading) / (double) 3);
                if (nilai % 2 == 0)
                {
                    nilai += 1;
                }

                return nilai;
            }
        }

        public int NilaiListening { get; set; }
        public int NilaiStructure { get; set; }
        public int NilaiReading { get; set; }

        public string TanggalMulai { get; set; }
        public string TanggalSelesai { get; set; }

        public int Year { get; set; }
        public int Month { get; set; } // 1-12
        public string MonthRomawi
        {
            get
            {
                this.Month = this.Month == 0 ? this.Month + 1 : this.Month;
                return this.Month == 1 ? "I" :
                                     this.Month == 2
                                         ? "II"
                                         : this.Month == 3
                                             ? "III"
                                             : this.Month == 4
                                                 ? "IV"
                                                 : this.Month == 5
                                                     ? "V"
                                                     : this.Month == 6
                                                         ? "VI"
                                                         : this.Month == 7
                                                             ? "VII"
                                                             : this.Month == 8
                                                                 ? "VIII"
                                                                 : this.Month == 9
                                                                     ? "IX"
                                                                     : this.Month == 10
                                                                         ? "X"
                                                                         : this.Month == 11
                                                                             ? "XI"
                                                                             : this.Month == 12
                                                                                 ? "XII"
                                                                                 : "";
            }
        }

        public int? Seq { get; set; }

        /// <summary>
        /// Seq 7 with Month 3 gives "7/EA/TOEFL/III/" followed by Year; a null Seq leaves the first
        /// segment empty, so the text starts with a slash.
        /// </summary>
        public string NomorSertifikat => $"{this.Seq}/EA/TOEFL/{this.MonthRomawi}/{this.Year}";
    }
}
