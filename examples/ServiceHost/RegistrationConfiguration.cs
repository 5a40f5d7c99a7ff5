/*
 * Holds the service name and version given at construction and exposes them read-only through the
 * processor registration configuration interface.
 */
using Common.ServiceInfrastructure.ConfigurationParts;

namespace ServiceHost
{
    public class RegistrationConfiguration : IProcessorRegistrationConfiguration
    {
        public RegistrationConfiguration(string serviceName, string serviceVersion)
        {
            ServiceName = serviceName;
            ServiceVersion = serviceVersion;
        }

        public string ServiceName { get; }
        public string ServiceVersion { get; }
    }
}
