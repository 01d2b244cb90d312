/*
 * Numbers the four Absensi kinds from 1 to 4, leaving zero unassigned.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum AbsensiTipeEnum
    {
        Hadir = 1,
        Alpha = 2,
        Sakit = 3,
        Izin = 4
    }

}
