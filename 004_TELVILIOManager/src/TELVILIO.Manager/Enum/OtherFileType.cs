namespace TELVILIO.Manager
{
    // OtherFile.Type untuk file pengaturan member, nilainya tidak boleh bentrok dengan OtherFileTypeEnum dan OtherFileEnum
    public enum OtherFileType : int
    {
        PengaturanGeneral = 60,
        PengaturanLogin = 61,
        PengaturanLaporan = 62,
        WarmingUp = 63,
    }
}
