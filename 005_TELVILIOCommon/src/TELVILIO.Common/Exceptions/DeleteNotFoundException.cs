/*
 * Defines a serializable exception type for a delete that finds nothing to remove, with the
 * standard message, inner-exception and serialization constructors plus one that takes an
 * arbitrary object.
 */
using System;
using System.Runtime.Serialization;

namespace TELVILIO.Common.Exceptions
{
    [Serializable]
    public class DeleteNotFoundException : Exception
    {
        private object p;

        public DeleteNotFoundException()
        {
        }

        /// <summary>
        /// Keeps the argument only in the private field and passes nothing to the base, so Message
        /// stays the default text.
        /// </summary>
        public DeleteNotFoundException(object p)
        {
            this.p = p;
        }

        public DeleteNotFoundException(string message) : base(message)
        {
        }

        public DeleteNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DeleteNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
