/*
 * Keeps registration state in one in-memory flag that registering sets, deregistering clears and
 * IsRegistered reports; the time-to-live argument is not used.
 */
using System.Threading.Tasks;
using Common.ServiceInfrastructure.Service;

namespace ServiceHost
{
    public class MemoryRegistrar : IProcessorRegistrar
    {
        private bool _isRegistered;

        public Task<bool> IsRegistered()
        {
            return Task.FromResult(_isRegistered);
        }

        public Task RegisterThisService(int timeToLiveSeconds)
        {
            _isRegistered = true;
            return Task.CompletedTask;
        }

        public Task DeregisterThisService()
        {
            _isRegistered = false;
            return Task.CompletedTask;
        }
    }
}
