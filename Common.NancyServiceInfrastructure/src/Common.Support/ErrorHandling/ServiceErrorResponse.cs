/*
 * Error body that the tests read as JSON from 500 responses, where Request is the method plus full
 * URL and Source is the name and version.
 */
using System;

namespace Common.Support.ErrorHandling
{
    public class ServiceErrorResponse
    {
        public string FriendlyMessage { get; set; }
        public string DebugMessage { get; set; }
        public string Request { get; set; }
        public string RequestParameterName { get; set; }
        public string MachineName { get; set; }
        public string Source { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
