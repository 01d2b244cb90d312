/*
 * Defines the data shapes for a student's tryouts: a purchased package summary, one scheduled exam
 * within a purchase, and that exam's result. The result type extends the exam type. It carries the
 * same purchase, schedule and timing identifiers, plus scores, passing data and rankings.
 */
using TELVILIO.Manager.Models;
using Newtonsoft.Json;

namespace TELVILIO.Addon.Pelravik.Dtos
{
    public class TryoutKuDTO : BaseDTO
    {
        public int PaketProgramBeliID { get; set; }
        public string Nama { get; set; }
        public int Jenis { get; set; }
        public int StatusID { get; set; }
        public string StatusStyle { get; set; }
        public string StatusName { get; set; }
        public int Harga { get; set; }
        public System.DateTime TanggalSelesai { get; set; }
        public string Keterangan { get; set; }
        public string UrlImage { get; set; }
        public bool IsLock { get; set; }
        public bool ShowRegular { get; set; }
        public int Tipe { get; set; }
        /// <summary>
        /// Computed on each read by casting Tipe to the Obsato package-type enum. A value with no
        /// matching enum member is returned as its digits.
        /// </summary>
        public string TipeName { get { return ((Obsato.Enum.ObsatoTipePaketProgramEnum)Tipe).ToString(); } }
    }



    public class TryoutKuPaketDTO
    {
        public int PaketProgramDetailID { get; set; }
        public int PaketProgramBeliID { get; set; }
        public int PaketProgramID { get; set; }
        public int SiswaID { get; set; }
        public int PaketProgramBeliPassingID { get; set; }
        public int JadwalUjianID { get; set; }
        public int JadwalUjianAbsensiID { get; set; }
        public int JenisWaktu { get; set; }
        public string JenisWaktuName { get; set; }
        public string JenisWaktuStyle { get; set; }
        public double Durasi { get; set; }
        /// <summary>
        /// Nullable, so a schedule that never set this flag stays distinct from false.
        /// </summary>
        public bool? IsFullDay { get; set; }
        public System.DateTime Tanggal { get; set; }
        public System.DateTime TanggalSelesai { get; set; }
        public string NamaPaket { get; set; }
    }

    public class TryoutKuHasilPaketDTO : TryoutKuPaketDTO
    {

        public double Nilai { get; set; }
        public double NilaiPassing { get; set; }
        public string HasilStatus { get; set; }
        public string NamaUniversitas { get; set; }
        public string Jurusan { get; set; }

        /// <summary>
        /// Each ranking pairs with the participant count of the same group. For example,
        /// RankingFromPaket 5 with PesertaFromPaket 120 reads as fifth of 120.
        /// </summary>
        public int RankingFromPaket { get; set; }
        public int RankingFromMinat { get; set; }
        public int PesertaFromPaket { get; set; }
        public int PesertaFromMinat { get; set; }

        public int PassingID { get; set; }
        public int PaketID { get; set; }
        public int PassingDetailID { get; set; }

        /// <summary>
        /// Unlike TryoutKuDTO.TipeName, this is a plain settable string, so whatever fills the
        /// object must supply it.
        /// </summary>
        public string TipeName { get; set; }
        public bool ShowRank { get; set; }
        public int? UpgradeReguler { get; set; }
        public int? UpgradePremium { get; set; }
    }
}
