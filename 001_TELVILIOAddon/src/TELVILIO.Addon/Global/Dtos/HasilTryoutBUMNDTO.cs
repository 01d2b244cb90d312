/*
 * Carries one participant's tryout result split into component scores (total, Akhlak, TKD, Wawasan
 * Kebangsaan and two generic scores), each beside the minimum it is compared to, plus a pass flag
 * and per-item detail lists. It holds no logic, so IsLolos is only as accurate as the code that
 * sets it.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System.Collections.Generic;
    using TELVILIO.Addon.Global.Enum;
    using TELVILIO.Manager.Models;

    public class HasilTryoutBUMNDTO : BaseDTO
    {
        public double NilaiTotal { get; set; }

        public double NilaiAkhlak { get; set; }

        public double NilaiTKD { get; set; }

        public double MinimalAkhlak { get; set; }

        public double MinimalTKD { get; set; }

        public bool IsLolos { get; set; }

        public List<HasilTryoutDTO> Detail { get; set; }

        /// <summary>
        /// Despite its name this is a list of HasilTryoutDTO rows, not a flag; IsLolos above is the
        /// boolean.
        /// </summary>
        public List<HasilTryoutDTO> IsLulus { get; set; }

        public double NilaiWawasanKebangsaan { get; set; }

        public double MinimalWawasanKebangsaan { get; set; }

        public double Nilai1 { get; set; }

        public double Nilai2 { get; set; }

        public double MinimalNilai1 { get; set; }

        public double MinimalNilai2 { get; set; }
    }
}
