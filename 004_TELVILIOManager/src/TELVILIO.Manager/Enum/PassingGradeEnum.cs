/*
 * None is 0 and is what an unset field holds; the others are 1 and 2.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum PassingGradeEnum : int
    {
        None = 0,
        Negeri = 1,
        Swasta = 2
    }
}
