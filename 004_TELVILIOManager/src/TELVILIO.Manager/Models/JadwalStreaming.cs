/*
 * Holds JadwalStreaming data and a report shape for JadwalUjian absensi rows. JadwalStreamingDTO
 * works out its type name, its start and end text and the time left until the start from stored
 * fields on every read. Its serialized values therefore depend on the clock at that moment.
 * ReportHitungCepatDto works out StatusName from StatusID through UjianEnum in the same way.
 */
using TELVILIO.Common.Extension;
using TELVILIO.Manager.Enum;
using System;

namespace TELVILIO.Manager.Models
{
    #region DTO

    public class JadwalStreamingDTO : BaseDTO
    {
        public int JadwalStreamingID { get; set; }
        public int Tipe { get; set; }
        public string TipeNama
        {
            // Tipe is non-nullable, so an unset value casts as 0, and a value with no
            // JadwalStreamingTipeEnum member prints as its digits.
            get { return ((JadwalStreamingTipeEnum)Tipe).ToString(); }
        }
        public int KelasID { get; set; }
        public string KelasNama { get; set; }
        public int KelasSesiID { get; set; }
        public string KelasSesiNama { get; set; }
        public DateTime? TanggalMulai { get; set; }
        public DateTime? TanggalSelesai { get; set; }
        public string Judul { get; set; }
        public string Materi { get; set; }
        public string Link { get; set; }
        public int? StatusID { get; set; }
        public int? CabangID { get; set; }
        public string CabangNama { get; set; }
        /// <summary>
        /// A null date falls back to the current UTC time before GetWib is applied, so a null start
        /// or end still yields text.
        /// </summary>
        public string MulaiString { get { return (TanggalMulai ?? DateTime.UtcNow).GetWib(); } }
        public string SelesaiString { get { return (TanggalSelesai ?? DateTime.UtcNow).GetWib(); } }
        /// <summary>
        /// Time left is measured against UTC now, and the subtraction ignores DateTimeKind, so
        /// TanggalMulai must hold UTC. The result is negative once the start has passed and near
        /// zero when TanggalMulai is null. A start 36 hours ahead gives SisaJam 36, SisaMenit 2160
        /// and SisaHari Math.Round(1.5) = 2, while 2.5 days also rounds to 2 under the default
        /// round-to-even rule.
        /// </summary>
        public double SisaHari { get { return Math.Round(((TanggalMulai ?? DateTime.UtcNow) - DateTime.UtcNow).TotalDays); } }
        public double SisaJam { get { return (((TanggalMulai ?? DateTime.UtcNow) - DateTime.UtcNow)).TotalHours; } }
        public double SisaMenit { get { return (((TanggalMulai ?? DateTime.UtcNow) - DateTime.UtcNow)).TotalMinutes; } }
        public bool? NeedAbsensi { get; set; }
    }

    public class JadwalStreamingViewDTO : JadwalStreamingDTO
    {

    }

    public class ReportHitungCepatRequestDto
    {
        public int? JadwalUjianAbsensiID { get; set; }
        public int? JadwalUjianID { get; set; }
        public int? SiswaID { get; set; }
        
    }

    public class ReportHitungCepatDto
    {
        public int JadwalUjianAbsensiID { get; set; }
        public int? Sequence { get; set; }
        public int SiswaID { get; set; }
        public string SiswaNama { get; set; }
        public string PaketNama { get; set; }
        public string KelasSesiNama { get; set; }
        public DateTime StartUjian { get; set; }
        public DateTime? EndUjian { get; set; }
        public string Username { get; set; }
        public int? StatusID { get; set;}
        /// <summary>
        /// A null StatusID gives an empty string; any other value gives the UjianEnum member name.
        /// </summary>
        public string StatusName { get {
                if (StatusID.HasValue)
                    return ((UjianEnum)StatusID.Value).ToString();
                else
                    return string.Empty;
            } }
        public decimal? LamaPengerjaan { get; set; }
        public int? ProvinsiID { get; set; }
        public string Provinsi { get; set; }
        public string AsalSekolah { get; set; }
        public string KodeVoucher { get; set; }
        public int PaketID { get; set; }
    }

    #endregion
}
