/*
 * Plain settable dashboard figures: registrant counts (all, this month, today, in check), income
 * for this and last month, and this month's per-package recap list.
 */
using System.Collections.Generic;
using TELVILIO.Addon.Obsato.Model;
using TELVILIO.Manager.Models;

namespace TELVILIO.Addon.Obsato.Dtos
{
    public class DashboardMaxDTO
    {
        public int PendaftarSemua { get; set; }
        public int PendaftarBulanIni { get; set; }
        public int PendaftarHariIni { get; set; }
        public int PendaftarOnCheck { get; set; }
        public int PendapatanBulanIni { get; set; }
        public int PendapatanBulanLalu { get; set; }
        public List<ViewDetailProgram> RekapPaketBulanIni { get; set; }
    }
}
