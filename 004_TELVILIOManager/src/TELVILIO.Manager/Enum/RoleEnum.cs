/*
 * Five roles from 0 to 4, with None at 0 as the default value.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum RoleEnum : int
    {
        None = 0,
        Administrator = 1,
        Pengajar = 2,
        Siswa = 3,
        Cabang = 4
    }
}
