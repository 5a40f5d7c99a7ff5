/*
 * Offers two POST endpoints that restore this service's registration. /reregister registers only
 * when the registrar reports the service missing. /reregister/force deregisters an existing
 * registration and then always registers again. Both endpoints check once more after a one-second
 * pause and return 200 if registered, or 417 ExpectationFailed if not.
 */
using System.Threading.Tasks;
using Common.ServiceInfrastructure.Service;
using Nancy;

namespace Common.NancyServiceInfrastructure.Modules
{
    public class ReregisterModule : NancyModule
    {
        public ReregisterModule(IServiceRegistrar serviceRegistrar) : base("/reregister")
        {
            Post("/", async o =>
            {
                var isRegistered = await serviceRegistrar.IsRegistered();
                if (!isRegistered)
                {
                    await serviceRegistrar.RegisterThisService(120);
                }

                // The one-second pause separates the registration call from the follow-up
                // IsRegistered check that decides the status code.
                await Task.Delay(1000);

                var isRegisteredAfter = await serviceRegistrar.IsRegistered();

                return isRegisteredAfter ? HttpStatusCode.OK : HttpStatusCode.ExpectationFailed;
            });

            Post("/force", async o =>
            {
                var isRegistered = await serviceRegistrar.IsRegistered();
                // Deregistration happens only for an existing entry, but the registration below
                // runs in every case.
                if (isRegistered)
                {
                    await serviceRegistrar.DeregisterThisService();
                }

                await Task.Delay(1000);

                await serviceRegistrar.RegisterThisService(120);

                await Task.Delay(1000);

                var isRegisteredAfter = await serviceRegistrar.IsRegistered();

                return isRegisteredAfter ? HttpStatusCode.OK : HttpStatusCode.ExpectationFailed;
            });
        }
    }
}
