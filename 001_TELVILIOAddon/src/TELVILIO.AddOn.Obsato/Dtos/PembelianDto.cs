/*
 * Pairs a purchase total with its per-program detail rows, as a plain container with no logic.
 */
using System.Collections.Generic;
using TELVILIO.Addon.Obsato.Enum;
using TELVILIO.Addon.Obsato.Model;
using TELVILIO.Manager.Models;
using Newtonsoft.Json;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class SummaryPembelianDTO
    {
        public int Total { get; set; }
        public List<ViewDetailProgram> Details { get; set; }
    }
}
