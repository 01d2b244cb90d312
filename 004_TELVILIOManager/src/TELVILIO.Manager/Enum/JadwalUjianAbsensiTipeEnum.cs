/*
 * Values 1 and 2 only, so an unset int 0 is undefined here.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum JadwalUjianAbsensiTipeEnum : int
    {
        Normal = 1,
        BulkInsert = 2
    }
}
