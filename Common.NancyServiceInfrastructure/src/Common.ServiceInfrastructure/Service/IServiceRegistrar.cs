/*
 * Checks, creates and removes this service's registration; registering takes a time-to-live in
 * seconds.
 */
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Service
{
    public interface IServiceRegistrar
    {
        Task<bool> IsRegistered();
        Task RegisterThisService(int timeToLiveSeconds);
        Task DeregisterThisService();
    }
}
