/*
 * Exception for a cancelled API request. A null or empty message falls back to the inner
 * exception's message, and then to a fixed cancellation text.
 */
using System;

namespace JalvaLix.Core.Exceptions
{
    public class CancelApiRequestException : ApplicationException
    {
        /// <summary>
        /// For example, a null message with no inner exception gives the fixed text.
        /// </summary>
        public CancelApiRequestException(string message, Exception innerException) :
            base(String.IsNullOrEmpty(message) 
                    ? innerException != null ? innerException.Message : "The request to the API was cancelled by user action." 
                    : message, innerException)
        {
        }
    }
}
