/*
 * Counts one member's rows in five tables, runs each count as its own query on a context the
 * instance creates and keeps, and returns the counts in one dashboard object. The
 * discussion-submission count is set to zero without a query.
 */
using System;
using System.Linq;
using TELVILIO.Database;
using TELVILIO.Manager.Models;

namespace TELVILIO.Manager
{
    public class DashboardManager
    {
        private readonly TELVILIOEntities context;
        public DashboardManager()
        {
            context = new TELVILIOEntities();
        }

        /// <summary>
        /// A member with no rows in a table gets zero for that count rather than an error.
        /// </summary>
        public DashboardDTO GetAll(int memberId)
        {
            DashboardDTO item = new DashboardDTO();
            item.JumlahCabang = context.Cabangs.Where(x => x.MemberID == memberId).Count();
            item.JumlahJadwalUjian = context.JadwalUjians.Where(x => x.MemberID == memberId).Count();
            item.JumlahKelasSesi = context.KelasSesis.Where(x => x.MemberID == memberId).Count();
            item.JumlahPengajarAktif = context.Pengajars.Where(x => x.MemberID == memberId).Count();
            item.JumlahPengajuanDiskusi = 0;
            item.JumlahSiswaAktif = context.Siswas.Where(x => x.MemberID == memberId).Count();
            return item;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
