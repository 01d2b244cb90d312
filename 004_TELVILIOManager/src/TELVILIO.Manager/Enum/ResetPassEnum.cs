/*
 * Four states 0 to 3 with no explicit base, so the underlying type is int.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum ResetPassEnum
    {
        None = 0,
        Waiting = 1,
        Success = 2,
        Expired = 3
    }
}
