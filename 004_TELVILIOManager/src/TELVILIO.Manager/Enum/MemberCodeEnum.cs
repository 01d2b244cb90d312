/*
 * Holds the single member Max, equal to 2, the same number as MemberEnum.MAX.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum MemberCodeEnum
    {
        Max = 2
    }
}
