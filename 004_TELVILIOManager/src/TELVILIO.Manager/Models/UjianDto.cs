/*
 * Exam delivery shapes. UjianDTO is one package and holds a list of UjianPelajaranDTO. Each of
 * those extends the PaketPelajaran entity with names, a start time, a question count and its
 * SoalUjianDTO questions. The remaining classes are the answer request and response, the
 * per-answer JawabanSoalDTO, and the requests to finish a subject or move to another subject.
 */
using TELVILIO.Common.Extension;
using TELVILIO.Database;
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class UjianDTO : BaseDTO
    {
        public int PaketID { get; set; }
        public string Nama { get; set; }
        public string Deskripsi { get; set; }
        public int JadwalUjianID { get; set; }
        /// <summary>
        /// Sekarang is computed on every read from DateTime.UtcNow. Its serialized value is the
        /// server's UTC time at that moment, while StartUjian and EndUjian are whatever was
        /// assigned.
        /// </summary>
        public DateTime Sekarang => DateTime.UtcNow;
        public DateTime StartUjian { get; set; }
        public DateTime EndUjian { get; set; }
        public bool IsPerPelajaran { get; set; }
        public bool? HideTimer { get; set; }
        public int? LayoutUjian { get; set; }
        public bool? UsePreventFraud { get; set; }
        public bool? UseRandomQuestion { get; set; }

        /// <summary>
        /// The initializer gives an empty list, so this is not null unless null is assigned.
        /// </summary>
        public List<UjianPelajaranDTO> UjianPelajaran { get; set; } = new List<UjianPelajaranDTO>();
    }
    /// <summary>
    /// Inherits every member of the PaketPelajaran entity and adds display and question data.
    /// </summary>
    public class UjianPelajaranDTO : PaketPelajaran
    {
        public string NamaPelajaran { get; set; }
        public string NamaPaket { get; set; }
        public string DeskripsiPaket { get; set; }
        public DateTime StartUjian { get; set; }
        public int JumlahSoal { get; set; }
        /// <summary>
        /// DataSoal also starts as an empty list. JumlahSoal is a separate field and is not derived
        /// from the count of this list.
        /// </summary>
        public List<SoalUjianDTO> DataSoal { get; set; } = new List<SoalUjianDTO>();
        public double? NilaiPassing { get; set; }

    }

    public class UjianJawbanReqDTO
    {
        public int? JadwalUjianID { get; set; }
        public int? UserID { get; set; }
        public int PaketID { get; set; }
        public int? JadwalUjianAbsensiID { get; set; }
    }

    public class UjianJawbanResDTO
    {
        public int PelajaranID { get; set; }
        public int PaketPelajaranID { get; set; }
        public string NamaPelajaran { get; set; }
        /// <summary>
        /// Starts as an empty list of answers for one subject.
        /// </summary>
        public List<JawabanSoalDTO> DataSoal { get; set; } = new List<JawabanSoalDTO>();
    }

    public class JawabanSoalDTO
    {
        public int PaketPelajaranID { get; set; }
        public int SoalID { get; set; }
        /// <summary>
        /// Jawaban is a string here, while KantongDTO stores it as an int.
        /// </summary>
        public string Jawaban { get; set; }
        public string JawabanEsai { get; set; }
        public int? Nilai { get; set; }
        public int? KantongID { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public decimal? Durasi { get; set; }

    }

    public class UjianSelesaiReqDTO
    {
        public int? JadwalUjianID { get; set; }
        public int PaketPelajaranID { get; set; }
        public int? UserID { get; set; }
    }
    public class PindahPelajaranDTO
    {
        public int JadwalUjianAbsensiID { get; set; }
        /// <summary>
        /// PelajaranKe is a plain int and is sent as 0 when left out.
        /// </summary>
        public int PelajaranKe { get; set; }
    }
}
