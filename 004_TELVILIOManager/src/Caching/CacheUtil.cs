using System;

namespace TELVILIO.Manager.Enum
{
    public enum CacheEnum
    {
        Member = 1,
        UjianWithID,
        PembahasanWithID,
        Ranking,
        JadwalStreaming,
        PaketProgramAktiv,
        LastCounterEndPoint,
        OtherFileType,
        SoalPaket,
        TryoutKu,
        PaketProgram,
        TotalSiswa,
        Kantong,
        Testimoni,
        Info,
        SoalByID
    }
}
