/*
 * Six states from 0 to 5; None at 0 is what an unset value reads as.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum UjianEnum : int
    {
        None = 0,
        SedangUjian = 1,
        SedangUjianDanUpdateJam = 2,
        Selesai = 3,
        ResetUjian = 4,
        Retry = 5
    }
}
