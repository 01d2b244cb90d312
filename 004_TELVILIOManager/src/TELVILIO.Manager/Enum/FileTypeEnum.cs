/*
 * Five file kinds numbered 1 to 5; the default value 0 names no member.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum FileTypeEnum : int
    {
        Image = 1,
        Pdf = 2,
        Excel = 3,
        Video = 4,
        Audio = 5,
    }
}
