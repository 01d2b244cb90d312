/*
 * Three values, 1 to 3; the underlying int 0 names none of them.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum JenisWaktuEnum : int
    {
        SatuDurasi = 1,
        PerPelajaran = 2,
        PerMapelDinamis = 3,
    }
}
