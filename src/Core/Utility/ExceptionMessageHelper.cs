/*
 * Extension methods that choose the text to show for an exception. The exception's own message is
 * used for a JalvaLix API exception whose response code ResponseCodeHelper marks as user friendly,
 * or whose message is exactly "Card not Found". Otherwise the default text is used.
 */
using System;
using JalvaLix.Core.API;
using JalvaLix.Core.Exceptions;

namespace JalvaLix.Core.Utility
{
    public static class ExceptionMessageHelper
    {
        public static string GetFriendlyOrDefaultMessage(this JalvaLixAPIException exc)
        {
            // Supplies a generic API error text as the default.
            return GetFriendlyOrDefaultMessage(exc, "A problem occurred while communicating with the API or during the processing of the data.");
        }

        public static string GetFriendlyOrDefaultMessage(this Exception exc, string defaultMessage)
        {
            var jalvaLixApiException = exc as JalvaLixAPIException;

            if (jalvaLixApiException != null && ResponseCodeHelper.IsUserFriendly(jalvaLixApiException.ResponseCode))
            {
                return exc.Message;
            }
         
            // Any other exception type falls through to the default, and so does a null exception,
            // since the cast then yields null.
            if (jalvaLixApiException != null && jalvaLixApiException.Message == "Card not Found")
            {
                return exc.Message;
            }

            return defaultMessage;  
        }

        public static bool IsCardNotFoundException(this Exception exc)
        {
            // The match is exact and case sensitive, so "card not found" returns false.
            return (exc is JalvaLixAPIException) ? exc.Message == "Card not Found" : false;
        }
    }
}
