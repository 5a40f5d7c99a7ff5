/*
 * Serves /health and /health/ping. An optional functional check is set through the static
 * SetFunctionalHealthCheck and is shared by every HealthModule instance. When no check is set,
 * every health check passes. /health throws when the check returns false. /health/ping with
 * fixregistration=true asks the registrar whether this service is registered and registers it if
 * not, unless the check fails.
 */
using System;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Service;
using Nancy;

namespace Common.NancyServiceInfrastructure.Modules
{
    public class HealthModule : NancyModule
    {
        private static Func<bool> _functionalHealthCheckFunc;

        public static void SetFunctionalHealthCheck(Func<bool> functionalHealthCheckFunc)
        {
            _functionalHealthCheckFunc = functionalHealthCheckFunc;
        }

        public HealthModule(IServiceRegistrar serviceRegistrar, IServiceRegistrationConfiguration serviceRegistrationConfiguration) : base("/health")
        {
            Get("/", args =>
            {
                var functionalHealthIndicator = _functionalHealthCheckFunc?.Invoke();
                // The indicator is a nullable bool. Null means no check was set and counts as
                // healthy, so only an explicit false fails.
                if (functionalHealthIndicator != null && functionalHealthIndicator == false)
                {
                    // Throwing, rather than returning, turns a failed check into a server error
                    // response, so callers see a non-success status.
                    throw new Exception($"ERROR. Service Not Healthy!");
                }
                return $"SUCCESS: Health Check - {serviceRegistrationConfiguration?.ServiceName}! {serviceRegistrationConfiguration?.ServiceVersion}";
            });

            Get("/ping", async args =>
            {
                var fixRegistrationString = Request.Query["fixregistration"];
                // Only a value that parses as true enables the repair. For example, "true" or
                // "True" gives true, while "yes", "false" or a missing parameter gives false.
                var fixRegistration = Boolean.TryParse(fixRegistrationString, out bool value) && value;

                if (fixRegistration)
                {
                    var isRegistered = await serviceRegistrar.IsRegistered();
                    if (!isRegistered)
                    {
                        var functionalHealthIndicator = _functionalHealthCheckFunc?.Invoke();
                        // A failed check skips registration and comes back as an ordinary string
                        // response marked FAIL instead of throwing.
                        if (functionalHealthIndicator != null && functionalHealthIndicator == false)
                        {
                            return $"FAIL: Ping - {serviceRegistrationConfiguration?.ServiceName}! (failed functional health check)";
                        }
                        
                        await serviceRegistrar.RegisterThisService(120);
                    }

                    return $"SUCCESS: Ping - {serviceRegistrationConfiguration?.ServiceName}! (with fix registration)";
                }

                return $"SUCCESS: Ping - {serviceRegistrationConfiguration?.ServiceName}!";
            });
        }
    }
}
