/*
 * Shape of a failed request's log record, which the tests read back from the index named error-
 * plus the service name.
 */
using System;

namespace Common.ServiceInfrastructure.Logging
{
    public class ErrorResponseLogEntry
    {
        public string Path { get; set; }
        public string Method { get; set; }
        public string Parameters { get; set; }
        public string UserHostAddress { get; set; }
        public string StackTrace { get; set; }
        public DateTime Timestamp { get; set; }
        public int StatusCode { get; set; }
    }
}
