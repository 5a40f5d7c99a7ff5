/*
 * Exception whose Message is the friendly message passed in.
 */
using System;

namespace Common.Support.ErrorHandling.Exceptions
{
    public class SimpleFriendlyException : Exception
    {
        public SimpleFriendlyException(string friendlyMessage, string debugMessage) : base(friendlyMessage)
        {
        }
    }
}
