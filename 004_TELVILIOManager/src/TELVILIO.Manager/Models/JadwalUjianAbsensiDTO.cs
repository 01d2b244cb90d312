/*
 * A student's exam attempt for one exam schedule: timing, status, score, rankings and fraud
 * counts. It also carries nested exam content and saved answers. The computed properties derive
 * display values. StartUjianString and EndUjianString format the times through the GetWib
 * extension. UserID mirrors the inherited CreatedBy. AnswerStorageTypeName turns the stored number
 * into an enum name. ResetNilaiRequest and JadwalUjianSesiDTO are small companion shapes.
 */
using TELVILIO.Common.Extension;
using TELVILIO.Database;
using TELVILIO.Manager.Enum;
using System;
using System.Collections.Generic;

namespace TELVILIO.Manager.Models
{
    public class JadwalUjianAbsensiDTO : BaseDTO
    {
        public int JadwalUjianAbsensiID { get; set; }
        public int JadwalUjianID { get; set; }
        public int? PaketID { get; set; }
        public int? PaketPelajaranID { get; set; }
        public int? StatusID { get; set; }
        public double? Durasi { get; set; }
        public int? LamaPengerjaan { get; set; }
        public DateTime StartUjian { get; set; }
        public DateTime? EndUjian { get; set; }
        /// <summary>
        /// The null-conditional skips GetWib when EndUjian is null and yields null, not an empty
        /// string.
        /// </summary>
        public string EndUjianString => EndUjian?.GetWib();
        public int? SiswaID { get; set; }
        public string SiswaNama { get; set; }
        public string SiswaEmail { get; set; }
        public string PaketNama { get; set; }
        /// <summary>
        /// UserID has no setter and returns the inherited CreatedBy, so it changes only when
        /// CreatedBy changes.
        /// </summary>
        public int? UserID => CreatedBy;
        public string KelasSesiNama { get; set; }
        public int? Skor { get; set; }
        public int? RankingPaket { get; set; }
        public int? RankingJadwal { get; set; }
        public double? SisaMenit { get; set; }
        /// <summary>
        /// StartUjian is not nullable, so this always calls GetWib, even on a default DateTime that
        /// was never set.
        /// </summary>
        public string StartUjianString => this.StartUjian.GetWib();

        public int PengajarID { get; set; }
        public int? CabangID { get; set; }
        public int? PelajaranKe { get; set; }
        public int? JenisWaktu { get; set; }
        public double? LewatiDurasi { get; set; }
        public DateTime? PelajaranKeStart { get; set; }
        public int? TotalSiswa { get; set; }
        public int? Retry { get; set; }
        public string Username { get; set; }
        public int Jenis { get; set; }
        public string FotoSiswa { get; set; }
        public int? Sequence { get; set; }
        public UjianDTO DataUjian { get; set; }
        /// <summary>
        /// KantongJson holds answers in the reduced KantongJsonDto shape, without KantongID or
        /// schedule ids.
        /// </summary>
        public List<KantongJsonDto> KantongJson { get; set; }
        public int? LayoutUjian { get; set; }
        public int? Tipe { get; set; }
        public bool? IsFraud { get; set; }
        public int? TotalFraud { get; set; }
        public int? AnswerStorageType{ get; set; }
        /// <summary>
        /// Returns an empty string when AnswerStorageType is null. Otherwise it casts to
        /// AnswerStorageTypeEnum, and Enum.ToString gives the member name. A number with no
        /// matching member comes back as its digits, for example "99".
        /// </summary>
        public string AnswerStorageTypeName
        {
            get
            {
                if (AnswerStorageType.HasValue)
                    return ((AnswerStorageTypeEnum)AnswerStorageType).ToString();
                return string.Empty;
            }
        } 

        public int? PilihanPelajaran1 { get; set; }
        public int? PilihanPelajaran2 { get; set; }
        public int? UjianSesi { get; set; }
    }

    /// <summary>
    /// Request to reset an attempt. The nullable StartUjian and DeleteKantong can be left out.
    /// NewStatusID is a plain int, so leaving it out sends 0.
    /// </summary>
    public class ResetNilaiRequest
    {
        public int JadwalUjianAbsensiID { get; set; }
        public DateTime? StartUjian { get; set; }
        public bool? DeleteKantong { get; set; }
        public int NewStatusID { get; set; }
    }
    /// <summary>
    /// One exam session number with its optional start and end times.
    /// </summary>
    public class JadwalUjianSesiDTO
    {
        public int? Sesi { get; set; }
        public DateTime? StartUjian { get; set; }
        public DateTime? EndUjian { get; set; }
    }
}
