/*
 * Pairs a long total with a list of ViewDetailProgram detail rows.
 */
namespace TELVILIO.Addon.Global.Dtos
{
    using System.Collections.Generic;
    using TELVILIO.Addon.Global.Model;

    public class SummaryPembelianDTO
    {
        public long Total { get; set; }

        public List<ViewDetailProgram> Details { get; set; }
    }
}
