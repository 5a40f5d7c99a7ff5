/*
 * Shape of one logged request; GeoLocation is the NEST geo-point type, which the tests read back
 * as lat and lon.
 */
using System;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    public class ServiceRequestLogEntry
    {
        public string Path { get; set; }
        public string Method { get; set; }
        public string Parameters { get; set; }
        public string UserHostAddress { get; set; }
        public DateTime Timestamp { get; set; }
        public GeoLocation GeoLocation { get; set; }
    }
}
