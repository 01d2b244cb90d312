/*
 * Error codes 1001 to 1004, with three of them also reachable under a second name.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum ErrorCodeEnum : int
    {
        MemberNotFound = 1001,
        UserNotFound = 1002,
        TooManyDevice = 1003,
        NotActive = 1004,
        /// <summary>
        /// Aliases share their targets' values, so turning 1002 back into a name may give either.
        /// </summary>
        UsernamePasswordInvalid = UserNotFound,
        MaxClientConnected = TooManyDevice,
        UserIsNotActive = NotActive,
    }
}
