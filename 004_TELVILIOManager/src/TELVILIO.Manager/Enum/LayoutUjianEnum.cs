/*
 * Two layout values, 1 and 2; 0 is not a defined member.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum LayoutUjianEnum : int
    {
        Normal = 1,
        Horizontal = 2,
    }
}
