/*
 * Defines the Obsato area's integer codes. They match the Global numbers for shared member names,
 * but add BUMN to package types and limit payment methods to Lainnya and TransferBank.
 * StatusPaketProgramBeliEnum renames four data-status values for purchase records.
 */
namespace TELVILIO.Addon.Obsato.Enum
{
    using System;

    public enum ObsatoDataStatusEnum
    {
        None = 0,
        WaitingPayment = 1,
        OnChecking = 2,
        Ready = 3,
        Done = 32,
        Canceled = 4,
        Hidden = 5,
        Upgrade = 6
    }

    // status PaketProgramBeli seperti dibaca ObsatoController (SetStatusPaketBeli): nilai ObsatoDataStatusEnum
    public enum StatusPaketProgramBeliEnum
    {
        /// <summary>
        /// Each member is cast from an ObsatoDataStatusEnum value, so the two stay in step; Done,
        /// Hidden and Upgrade have no name here.
        /// </summary>
        Pending = (int)ObsatoDataStatusEnum.WaitingPayment,
        WaitingForConf = (int)ObsatoDataStatusEnum.OnChecking,
        Active = (int)ObsatoDataStatusEnum.Ready,
        UnActive = (int)ObsatoDataStatusEnum.Canceled
    }

    public enum ObsatoJenisPaketProgramEnum
    {
        None = 0,
        /// <summary>
        /// Named Gratis here where Global uses Free, with the same value 1.
        /// </summary>
        Gratis = 1,
        Regular = 2,
        Premium = 3
    }

    public enum ObsatoJenisWaktuEnum
    {
        None = 0,
        Terjadwal = 1,
        PerPelajaran = 2,
        PerMapelDinamis = 3
    }

    public enum ObsatoPendaftarEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2
    }

    public enum ObsatoStatusPaketEnum
    {
        None = 0,
        Ready = 1,
        Expired = 2
    }

    public enum ObsatoStatusPendaftarEnum
    {
        None = 0,
        WaitingConfirm = 1,
        Confirm = 2,
        Expired = 3
    }

    public enum ObsatoTipePaketProgramEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2,
        UTBKNonIRT = 3,
        BUMN = 4
    }

    public enum ObsatoJenisPromoEnum
    {
        None = 0,
        Persentase = 1,
        Nominal = 2
    }

    public enum ObsatoMetodeBayarEnum
    {
        Lainnya = 0,
        TransferBank = 1
    }
}
