using TELVILIO.Manager.Enum;

namespace TELVILIO.Manager
{
    // JadwalUjian.Jenis yang nilainya disimpan di TempNilaiUjianUTBK (jenis UTBK pada JenisUjianEnum)
    public enum JenisPaket : int
    {
        UtbkPasca = (int)JenisUjianEnum.UTBK,
        Pintar = (int)JenisUjianEnum.UTBKDetail,
        Pintar2 = (int)JenisUjianEnum.UTBKDetailRampung
    }
}
