using System;

namespace TELVILIO.Manager.Enum
{
    public enum TipeSkorEnum
    {
        /// <summary>
        /// Starts at 1, so default(TipeSkorEnum), which is 0, matches none of these.
        /// </summary>
        Normal = 1, // di sepasang soal cuma 1 jawaban benar dan salah. normal
        SkorBenarSalah = 2, //4.jawaban
        SkorPilihan = 3, // 5.jawaban
        SkorBenarSalahKosong = 4 // khusus 5 jawaban
    }
}
