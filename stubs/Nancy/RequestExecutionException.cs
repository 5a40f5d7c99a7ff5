// Stand-in for Nancy: only what this project calls.
using System;

namespace Nancy
{
    public class RequestExecutionException : Exception
    {
        public RequestExecutionException(Exception innerException) : base("The request could not be executed.", innerException)
        {
        }
    }
}
