/*
 * Values 1 to 4 and 10 to 12, leaving 5 through 9 unused.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum OtherFileTypeEnum : int
    {
        NoType = 1,
        Promo = 2,
        Agenda = 3,
        Informasi = 4,

        Artikel = 10,
        Testimoni = 11,
        Banner = 12,
    }
}
