/*
 * Defines the shared integer codes for purchase status, package tier, schedule kind, payment
 * status, promo kind, material type, payment method and API response status, plus an int constant
 * for comparing MetodeBayar directly. Values are explicit and several skip numbers, so stored ints
 * must be matched by value, not by position.
 */
namespace TELVILIO.Addon.Global.Enum
{
    using System;

    public enum GlobalDataStatusEnum
    {
        None = 0,
        WaitingPayment = 1,
        OnChecking = 2,
        Ready = 3,
        Done = 32,
        Canceled = 4,
        Hidden = 5,
        Upgrade = 6,
        Expired = 7,
        /// <summary>
        /// Alias for 1: two names share one value, so converting 1 back to a name may give either
        /// one.
        /// </summary>
        DiTerimaSementara = WaitingPayment // pesanan diterima, pembayaran (midtrans) belum dikonfirmasi
    }

    public enum GlobalJenisPaketProgramEnum
    {
        None = 0,
        Free = 1,
        Regular = 2,
        Premium = 3
    }

    public enum GlobalJenisWaktuEnum
    {
        None = 0,
        Terjadwal = 1,
        PerPelajaran = 2,
        PerMapelDinamis = 3
    }

    public enum GlobalPendaftarEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2
    }

    public enum GlobalStatusPaketEnum
    {
        Draft = 0,
        Ready = 1,
        Expired = 2
    }

    public enum GlobalStatusPendaftarEnum
    {
        None = 0,
        WaitingConfirm = 1,
        Confirm = 2,
        Expired = 3
    }

    public enum GlobalStatusTagihan
    {
        BelumBayar = 0,
        SuksesBayar = 1,
        /// <summary>
        /// No member has the value 2, so a stored 2 prints as "2".
        /// </summary>
        Failed = 3,
        Expired = 4
    }

    public enum GlobalTipePaketProgramEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2,
        UTBKNonIRT = 3
    }

    public enum GlobalJenisPromoEnum
    {
        None = 0,
        Persentase = 1,
        Nominal = 2
    }

    public enum GlobalTypeMateri
    {
        Materi = 1,
        Soal = 2,
        Tugas = 3
    }

    public enum GlobalMetodeBayarEnum
    {
        Lainnya = 0,
        TransferBank = 1,
        BniVa = 2,
        BsiVa = 3,
        MandiriVa = 4,
        MandiriQris = 5
    }

    // GlobalEnum.MetodeBayarEnum: nilai MetodeBayar (int) untuk dibandingkan langsung; midtrans = 0 (Lainnya)
    public static class GlobalEnum
    {
        public static class MetodeBayarEnum
        {
            /// <summary>
            /// A const, so the value 0 is copied into callers when they compile; changing Lainnya
            /// requires rebuilding them.
            /// </summary>
            public const int MidTrans = (int)GlobalMetodeBayarEnum.Lainnya;
        }
    }

    public enum ResponseStatusEnum
    {
        Success = 200,
        AlreadyRegisteredPendaftaran = 1005,
        NotFound = 1006
    }
}
