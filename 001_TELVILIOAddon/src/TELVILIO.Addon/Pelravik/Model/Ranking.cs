/*
 * Ranking results for an exam schedule. Each RankingDTO is one student's rank, score, passing mark
 * and outcome, optionally with per-subject Details. RankingRequestDTO carries an Id, a search
 * Keyword and a WithDetail flag that selects whether Details are wanted.
 */
using System.Collections.Generic;

namespace TELVILIO.Addon.Pelravik.Model
{
    public class RankingDTO
    {
        public long SiswaID { get; set; }
        public long JadwalUjianID { get; set; }
        public long JadwalUjianAbsensiID { get; set; }
        public int Ranking { get; set; }
        public string NamaSiswa { get; set; }
        public string NamaUniversitas { get; set; }
        public string Jurusan { get; set; }
        public string HasilStatus { get; set; }
        public double Nilai { get; set; }
        public double Passing { get; set; }

        /// <summary>
        /// Per-subject rows for the same student, with NilaiUTBK and counts of correct and wrong
        /// answers.
        /// </summary>
        public List<RankingDetailDTO> Details { get; set; }
    }

    public class RankingDetailDTO
    {
        public long SiswaID { get; set; }
        public int PelajaranID { get; set; }
        public int PaketPelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        public double NilaiUTBK { get; set; }
        public int Benar { get; set; }
        public int Salah { get; set; }
    }

    public class RankingRequestDTO
    {
        public int Id { get; set; }
        public string Keyword { get; set; }
        public bool WithDetail { get; set; }
    }
}
