/*
 * Twenty values numbered 1 to 20 without gaps, stored as int; renumbering any member would change
 * what an already persisted int maps to, so additions fit best at 21.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum JenisUjianEnum : int
    {
        SBMPTN = 1,
        UN = 2,
        UTBK = 3,
        PSIKOTEST = 4,
        UTS = 5,
        CPNS = 6,
        UTBKNonIRT = 7,
        UTMBK = 8,
        SIMAKUI = 9,
        LATIHAN = 10,
        TOEFL = 11,
        TMB = 12,
        BUMNInggris = 13,
        OSN = 14,
        TKA = 15,
        TPA = 16,
        TBI = 17,
        STIS = 18,
        UTBKDetail = 19,
        UTBKDetailRampung = 20,
    }
}
