/*
 * Defines the Pelravik area's integer codes for data status, package tier, schedule kind,
 * registrant, package status, registrant status and package type. The numbers equal those of the
 * same-named members in the Global enums.
 */
namespace TELVILIO.Addon.Pelravik.Enum
{
    using System;

    public enum PelravikDataStatusEnum
    {
        None = 0,
        WaitingPayment = 1,
        OnChecking = 2,
        Ready = 3,
        /// <summary>
        /// Done is 32, out of sequence with the other statuses.
        /// </summary>
        Done = 32,
        Canceled = 4,
        Hidden = 5
    }

    public enum PelravikJenisPaketProgramEnum
    {
        None = 0,
        Free = 1,
        Regular = 2,
        Premium = 3
    }

    public enum PelravikJenisWaktuEnum
    {
        None = 0,
        Terjadwal = 1,
        PerPelajaran = 2
    }

    public enum PelravikPendaftarEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2
    }

    public enum PelravikStatusPaketEnum
    {
        None = 0,
        Ready = 1,
        Expired = 2
    }

    public enum PelravikStatusPendaftarEnum
    {
        None = 0,
        WaitingConfirm = 1,
        Confirm = 2,
        Expired = 3
    }

    public enum PelravikTipePaketProgramEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2
    }
}
