/*
 * Message is taken from the response's FriendlyMessage, so a null response throws
 * NullReferenceException while the exception is built.
 */
using System;

namespace Common.Support.ErrorHandling.Exceptions
{
    public class GeneralServiceException : Exception
    {
        public GeneralServiceException(ServiceErrorResponse serviceErrorResponse) : base(serviceErrorResponse.FriendlyMessage)
        {
        }
    }
}
