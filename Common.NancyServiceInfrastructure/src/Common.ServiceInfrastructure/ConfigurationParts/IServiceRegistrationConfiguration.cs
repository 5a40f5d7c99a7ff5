/*
 * Read-only name and version that identify a service.
 */
namespace Common.ServiceInfrastructure.ConfigurationParts
{
    public interface IServiceRegistrationConfiguration
    {
        string ServiceName { get; }
        string ServiceVersion { get; }
    }
}
