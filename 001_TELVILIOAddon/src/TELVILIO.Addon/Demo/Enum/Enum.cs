/*
 * Fixes the integer codes the Demo area uses for data status, package tier, schedule kind,
 * registrant, package status, registrant status and package type. Each member's number equals that
 * of the same-named member in the matching Global enum, so stored ints can be cast between the
 * two.
 */
namespace TELVILIO.Addon.Demo.Enum
{
    public enum DemoDataStatusEnum
    {
        None = 0,
        WaitingPayment = 1,
        OnChecking = 2,
        Ready = 3,
        /// <summary>
        /// Done is 32, not 6, so declared order is not numeric order, and sorting by value puts it
        /// after Hidden.
        /// </summary>
        Done = 32,
        Canceled = 4,
        Hidden = 5
    }

    public enum DemoJenisPaketProgramEnum
    {
        None = 0,
        Free = 1,
        Regular = 2,
        Premium = 3
    }

    public enum DemoJenisWaktuEnum
    {
        None = 0,
        Terjadwal = 1,
        PerPelajaran = 2
    }

    public enum DemoPendaftarEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2
    }

    public enum DemoStatusPaketEnum
    {
        None = 0,
        Ready = 1,
        Expired = 2
    }

    public enum DemoStatusPendaftarEnum
    {
        None = 0,
        WaitingConfirm = 1,
        Confirm = 2,
        Expired = 3
    }

    public enum DemoTipePaketProgramEnum
    {
        None = 0,
        UTBK = 1,
        CPNS = 2
    }
}
