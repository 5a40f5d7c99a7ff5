/*
 * Marker interface that adds no members to the service registration configuration.
 */
namespace Common.ServiceInfrastructure.ConfigurationParts
{
    public interface IProcessorRegistrationConfiguration : IServiceRegistrationConfiguration
    {
    }
}
