/*
 * Marker interface that adds nothing to IServiceRegistrar.
 */
namespace Common.ServiceInfrastructure.Service
{
    public interface IProcessorRegistrar : IServiceRegistrar
    {
    }
}
