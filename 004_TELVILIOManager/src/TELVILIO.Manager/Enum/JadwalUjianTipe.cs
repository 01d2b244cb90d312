namespace TELVILIO.Manager
{
    // JadwalUjian.Jenis khusus di luar JenisUjianEnum
    public enum JadwalUjianTipe : int
    {
        Socratic = 21,
    }
}
