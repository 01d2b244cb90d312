/*
 * Data-only shapes for tryout charts, score rankings and per-program summaries. None of them has
 * behavior, and nothing here checks that related lists have equal lengths.
 */
using System.Collections.Generic;

namespace TELVILIO.Addon.Obsato.Model
{
    public class GrafikTryoutDto
    {
        public List<string> NamaPaket { get; set; }
        public List<int> JumlahTryout { get; set; }
        public List<double> NilaiTryout { get; set; }
        public List<double> NilaiRataRata { get; set; }
    }

    /// <summary>
    /// Has the same four members as GrafikTryoutDto but is a distinct type, so one cannot be
    /// assigned where the other is expected.
    /// </summary>
    public class GrafikDetailTryoutDto
    {
        public List<string> NamaPaket { get; set; }
        public List<int> JumlahTryout { get; set; }
        public List<double> NilaiTryout { get; set; }
        public List<double> NilaiRataRata { get; set; }
    }

    public class RankingDTO
    {
        /// <summary>
        /// SiswaID and JadwalUjianID are long here, while TempTryoutKuHasilPaket and
        /// ViewNilaiRataRata use int for them, so copying between these types needs explicit
        /// narrowing.
        /// </summary>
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
        /// Holds per-subject rows for this student. Each RankingDetailDTO repeats SiswaID, which
        /// lets a flat list of details be grouped by student.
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
        /// <summary>
        /// Fully qualified because the type comes from TELVILIO.Manager.Models, a namespace this
        /// file does not import.
        /// </summary>
        public List<TELVILIO.Manager.Models.ViewRanking> Rankings { get; set; }
        public int Jenis { get; set; }
    }

    public class TempTryoutKuHasilPaket
    {
        public int SiswaID { get; set; }
        public string NamaSiswa { get; set; }
        public string NamaPaket { get; set; }
        /// <summary>
        /// Nilai is an int here while RankingDTO holds scores as double, so a value cast into this
        /// type loses any fraction.
        /// </summary>
        public int Nilai { get; set; }
        public int JadwalUjianID { get; set; }
    }

    public class ViewDetailProgram
    {
        public int PaketProgramID { get; set; }
        public string Nama { get; set; }
        public int Harga { get; set; }
        public int JumlahPendaftar { get; set; }
        public int Total { get; set; }
        public int RowNumber { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
    }

    public class ViewNilaiRataRata
    {
        public int JadwalUjianID { get; set; }
        public int Sesi { get; set; }
        public int Rate { get; set; }
    }
}
