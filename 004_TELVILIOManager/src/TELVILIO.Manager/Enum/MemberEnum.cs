/*
 * Thirty-four values numbered 1 to 34 with no gaps, as int; MAX equals 2, matching
 * MemberCodeEnum.Max.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum MemberEnum : int
    {
        DEMO = 1,
        MAX = 2,
        OPTM = 3,
        STBRN = 4,
        RUA = 5,
        PPTN = 6,
        AKPRE = 7,
        ALFZ = 8,
        GEMP = 9,

        /// <summary>
        /// Numbering runs on from 10 after the blank line, so the next free value is 35.
        /// </summary>
        ALFZ2 = 10,
        GEMP2 = 11,
        GEMP3 = 12,
        ALFZ3 = 13,
        TPE = 14,
        ALFZ4 = 15,
        PPTN2 = 16,
        SMART = 17,
        ACCES = 18,
        NAKES = 19,
        AKCPN = 20,
        ALFZ5 = 21,
        ZNBL = 22,
        PPTN3 = 23,
        DESI = 24,
        BTR = 25,
        DESI2 = 26,
        DESI3 = 27,
        RY = 28,
        DESI4 = 29,
        AKTA = 30,
        BTR2 = 31,
        ZEN = 32,
        EA = 33,
        KHW = 34,
    }
}
