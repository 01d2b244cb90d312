/*
 * Defines the Priteno area's integer codes, including a Saintek or Soshum passing category. The
 * other enums use the Global numbers for shared names but stop before Hidden.
 */
namespace TELVILIO.Addon.Priteno.Enum
{
    /// <summary>
    /// Starts at 1 with no zero member, so an unassigned field of this type holds 0, which has no
    /// name.
    /// </summary>
    public enum KategoriPassingEnum
    {
        Saintek = 1,
        Soshum = 2
    }

    public enum PritenoDataStatusEnum
    {
        None = 0,
        WaitingPayment = 1,
        OnChecking = 2,
        Ready = 3,
        Done = 32,
        Canceled = 4
    }

    public enum PritenoJenisPaketProgramEnum
    {
        None = 0,
        Free = 1,
        Regular = 2,
        Premium = 3
    }

    public enum PritenoJenisWaktuEnum
    {
        None = 0,
        Terjadwal = 1,
        PerPelajaran = 2
    }

    public enum PritenoStatusPaketEnum
    {
        None = 0,
        Ready = 1,
        Expired = 2
    }

    public enum PritenoStatusPendaftarEnum
    {
        None = 0,
        WaitingConfirm = 1,
        Confirm = 2,
        Expired = 3
    }
}
