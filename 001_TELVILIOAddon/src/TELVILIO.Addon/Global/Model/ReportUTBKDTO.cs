/*
 * Report row for one student's exam result. It repeats most RankingDTO fields as its own copies,
 * without Jenis and NilaiTka but with PaketID and Sesi. Since it does not inherit from RankingDTO,
 * a field added there does not appear here.
 */
namespace TELVILIO.Addon.Global.Model
{
    using System.Collections.Generic;
    using TELVILIO.Manager.Models;

    public class ReportUTBKDTO
    {
        public int SiswaID { get; set; }

        public long JadwalUjianID { get; set; }

        public long JadwalUjianAbsensiID { get; set; }

        public int Ranking { get; set; }

        public string NamaSiswa { get; set; }

        public string NamaUniversitas { get; set; }

        public string Jurusan { get; set; }

        public string HasilStatus { get; set; }

        public double Nilai { get; set; }

        public double Passing { get; set; }

        public int PaketID { get; set; }

        public List<RankingDetailDTO> Details { get; set; }

        public bool IsMine { get; set; }

        public string UrlFoto { get; set; }

        public int Sesi { get; set; }

        public List<NilaiDetailPassingDto> DetailPassing { get; set; }
    }
}
