/*
 * Five kinds numbered 1 to 5 as int; 0 is not defined.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum JenisSoalEnum: int
    {
        PilihanGanda = 1,
        EsaiKhususAngka = 2,
        EsaiUmum = 3,
        PGComplex = 4,
        JawabanGanda = 5,
    }
}
