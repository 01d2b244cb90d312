/*
 * None is 0, so a default instance of this enum reads as None.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum PaketPelajaranJenisEnum : int
    {
        None = 0,
        Wajib = 1,
        Pilihan = 2,
    }
}
