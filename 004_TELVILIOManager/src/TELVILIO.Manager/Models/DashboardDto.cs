/*
 * Holds a set of dashboard counts. All are plain ints, so any count that is not assigned reads as
 * 0 rather than null.
 */
namespace TELVILIO.Manager.Models
{
    public class DashboardDTO
    {
        public int JumlahSiswaAktif { get; set; }
        public int JumlahPengajarAktif { get; set; }
        public int JumlahCabang { get; set; }
        public int JumlahKelasSesi { get; set; }
        public int JumlahPengajuanDiskusi { get; set; }
        public int JumlahJadwalUjian { get; set; }

        public int TotalSiswa { get; set; }

        
    }
}
