/*
 * Result shapes for GetRanking: one row per student result with its position, plus optional
 * per-subject scores in the package's subject order.
 */
using System.Collections.Generic;

namespace TELVILIO.Addon.Priteno.Model
{
    public class RankingDTO
    {
        /// <summary>
        /// A long, because ROW_NUMBER yields bigint.
        /// </summary>
        public long Ranking { get; set; }
        public int SiswaID { get; set; }
        public long JadwalUjianID { get; set; }
        public int Nilai { get; set; }
        public string HasilStatus { get; set; }
        public string NamaSiswa { get; set; }
        public string NamaUniversitas { get; set; }
        public string Jurusan { get; set; }
        public List<RankingDetailDTO> Details { get; set; }
    }

    public class RankingDetailDTO
    {
        public int PaketPelajaranID { get; set; }
        public int PelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        public int NilaiUTBK { get; set; }
        public int Benar { get; set; }
        public int Salah { get; set; }
        /// <summary>
        /// Used to attach each detail row to its student's ranking row.
        /// </summary>
        public int SiswaID { get; set; }
    }
}
