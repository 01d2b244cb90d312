/*
 * Two values, 1 and 2; a default 0 matches neither member.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum JadwalStreamingTipeEnum : int
    {
        PerKelas = 1,
        PerKelasSesi = 2
    }
}
