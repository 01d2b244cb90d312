/*
 * Six bank values, numbered 1 to 6 by implicit increment from BCA.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum BankEnum
    {
        BCA = 1,
        BRI,
        Mandiri,
        PermataBank,
        BSI,
        Muammalat

    }
}
