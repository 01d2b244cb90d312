/*
 * Two answer storage modes; OnSubmit takes value 2 implicitly after SaveImmediately.
 */
using System;

namespace TELVILIO.Manager.Enum
{
    public enum AnswerStorageTypeEnum
    {
        SaveImmediately = 1,
        OnSubmit
    }

}
