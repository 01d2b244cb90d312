/*
 * Returns the exception's message followed, when there is an inner exception with a non-empty
 * message, by that message in parentheses, as in "Save failed ( timeout)". Deeper inner exceptions
 * are not included.
 */
using System;

namespace TELVILIO.Common.Handlers
{
    public class MessageErrorHandler
    {
        public string GetMessageError(Exception ex)
        {
            if (ex.InnerException == null)
                return ex.Message;
            else
            {
                var innerMessage = string.IsNullOrEmpty(ex.InnerException.Message) ? "" : " ( " + ex.InnerException.Message + ")";
                return ex.Message + innerMessage;
            }       
        }
    }
}
