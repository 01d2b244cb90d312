/*
 * CacheEnum numbers sixteen cache categories from 1 upward implicitly, so inserting a member
 * mid-list shifts every later value.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum CacheEnum
    {
        Member = 1,
        Ujian,
        Pembahasan,
        Ranking,
        JadwalStreaming,
        PaketProgramAktif,
        LastCounterEndPoint,
        OtherFileType,
        Soal,
        Tryoutku,
        PaketProgram,
        TotalSiswa,
        KantongJawaban,
        Testimoni,
        Info,
        Soal2
    }
}
