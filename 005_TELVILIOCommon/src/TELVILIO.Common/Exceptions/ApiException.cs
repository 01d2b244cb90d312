/*
 * Exception for API-level errors; the constructor that takes a detail object stores it under the
 * key Detail in Exception.Data.
 */
using System;

namespace TELVILIO.Common.Exceptions
{
    [Serializable]
    public class ApiException : Exception
    {
        public ApiException()
        {
        }

        public ApiException(string message) : base(message)
        {
        }

        public ApiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ApiException(string message, object detail) : base(message)
        {
            Data["Detail"] = detail;
        }
    }
}
