/*
 * Drives a full service over HTTP through TestService. It covers the health and ping texts,
 * registration through ping and reregister, the JSON error body for each exception type, and the
 * CORS preflight. A local registrar that never reports itself registered exercises the 417 path.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Common.NancyServiceInfrastructure.Modules;
using Common.ServiceInfrastructure.Service;
using Newtonsoft.Json.Linq;
using ServiceHost;
using Xunit;

namespace Backend.Tests
{
    public class ServiceHttpTests
    {
        [Fact]
        public async Task Health_and_ping_answer_and_fix_registration_registers()
        {
            var registrar = new MemoryRegistrar();
            using (var service = TestService.ForService(registrar))
            {
                Assert.Equal("SUCCESS: Health Check - test-service! 2.0.0", await service.Client.GetStringAsync("/health"));
                Assert.Equal("SUCCESS: Ping - test-service!", await service.Client.GetStringAsync("/health/ping"));
                // A plain ping leaves the registrar untouched; only fixregistration=true
                // registers, and the reply says so.
                Assert.False(await registrar.IsRegistered());
                Assert.Equal("SUCCESS: Ping - test-service! (with fix registration)", await service.Client.GetStringAsync("/health/ping?fixregistration=true"));
                Assert.True(await registrar.IsRegistered());
            }
        }

        [Fact]
        public async Task Failing_health_check_answers_500_and_refuses_to_fix_registration()
        {
            // The functional health check is static and shared by every service in the process, so
            // it is reset in finally. Test parallelization is off, so no other test runs while it
            // is set.
            HealthModule.SetFunctionalHealthCheck(() => false);
            try
            {
                using (var service = TestService.ForService())
                {
                    var health = await service.Client.GetAsync("/health");
                    Assert.Equal(HttpStatusCode.InternalServerError, health.StatusCode);
                    Assert.Equal("ERROR. Service Not Healthy!", (string)JObject.Parse(await health.Content.ReadAsStringAsync())["FriendlyMessage"]);
                    // With the failing check, ping answers FAIL even when asked to fix
                    // registration.
                    Assert.StartsWith("FAIL: Ping", await service.Client.GetStringAsync("/health/ping?fixregistration=true"));
                }
            }
            finally
            {
                HealthModule.SetFunctionalHealthCheck(null);
            }
        }

        [Fact]
        public async Task Reregister_answers_200_when_registered_and_417_when_not()
        {
            using (var service = TestService.ForService())
            {
                // With the default in-memory registrar, both reregister and its force variant
                // answer 200.
                Assert.Equal(HttpStatusCode.OK, (await service.Client.PostAsync("/reregister", null)).StatusCode);
                Assert.Equal(HttpStatusCode.OK, (await service.Client.PostAsync("/reregister/force", null)).StatusCode);
            }
            using (var service = TestService.ForService(new RefusingRegistrar()))
            {
                // RefusingRegistrar reports not registered even after RegisterThisService, so
                // reregister answers 417 ExpectationFailed.
                Assert.Equal(HttpStatusCode.ExpectationFailed, (await service.Client.PostAsync("/reregister", null)).StatusCode);
            }
        }

        /// <summary>
        /// A plain Exception gives its own message as FriendlyMessage, while the two friendly
        /// exception types give their friendly message.
        /// </summary>
        [Theory]
        [InlineData("Exception", "TEST Exception Message")]
        [InlineData("GeneralServiceException", "TEST Friendly Message")]
        [InlineData("SimpleFriendlyException", "TEST Friendly Message")]
        public async Task Exceptions_answer_500_with_the_error_json(string exception, string friendlyMessage)
        {
            using (var service = TestService.ForService())
            {
                var response = await service.Client.GetAsync("/throwmockexception/" + exception);
                var error = JObject.Parse(await response.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal(friendlyMessage, (string)error["FriendlyMessage"]);
                // Request is the method plus the full absolute URL; BaseAddress ends with a slash,
                // so the path follows it directly.
                Assert.Equal($"GET {service.Client.BaseAddress}throwmockexception/{exception}", (string)error["Request"]);
                Assert.Equal("test-service, 2.0.0", (string)error["Source"]);
                // Casting a missing JSON property to string gives null, so these check that each
                // field is absent or null.
                Assert.All(new[] { "Trace", "MachineName", "RequestParameterValue" }, name => Assert.Null((string)error[name]));
            }
        }

        [Fact]
        public async Task A_preflight_gets_the_cors_headers_and_an_unknown_path_is_404()
        {
            using (var service = TestService.ForService())
            {
                // An OPTIONS request with Origin and Access-Control-Request-Headers forms a CORS
                // preflight, which must get 200 and the fixed allow headers.
                var preflight = new HttpRequestMessage(HttpMethod.Options, "/health");
                preflight.Headers.Add("Origin", "http://example.org");
                preflight.Headers.Add("Access-Control-Request-Headers", "Content-type");
                var response = await service.Client.SendAsync(preflight);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
                Assert.Equal("GET, POST, PUT, DELETE, OPTIONS", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
                Assert.Equal("Authorization, Accept, Origin, Content-type", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
                Assert.Equal(HttpStatusCode.NotFound, (await service.Client.GetAsync("/nowhere")).StatusCode);
            }
        }

        /// <summary>
        /// Always reports unregistered and ignores registration calls, so the service can never
        /// become registered.
        /// </summary>
        private class RefusingRegistrar : IServiceRegistrar
        {
            public Task<bool> IsRegistered() => Task.FromResult(false);
            public Task RegisterThisService(int timeToLiveSeconds) => Task.CompletedTask;
            public Task DeregisterThisService() => Task.CompletedTask;
        }
    }
}
