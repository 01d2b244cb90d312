/*
 * Two values, 1 and 2; a default 0 is neither of them.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum MemberTipeEnum : int
    {
        INTERNAL = 1,
        EXSTERNAL = 2
    }
}
