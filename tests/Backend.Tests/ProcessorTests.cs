/*
 * Starts a processor bootstrapper with an in-memory registrar and the local Elasticsearch server
 * from TestService. It then checks the health text, the Source field of the 500 error body, and
 * the logged stack trace.
 */
using System.Net;
using System.Threading.Tasks;
using Common.NancyServiceInfrastructure;
using Newtonsoft.Json.Linq;
using ServiceHost;
using Xunit;

namespace Backend.Tests
{
    public class ProcessorTests
    {
        [Fact]
        public async Task Processor_answers_health_and_errors_and_logs_the_exception()
        {
            var configuration = new RegistrationConfiguration("test-processor", "3.0.0");
            using (var service = new TestService(elasticSearchUri => new CustomProcessorBootstrapper("test-processor", elasticSearchUri, new MemoryRegistrar(), configuration)))
            {
                Assert.Equal("SUCCESS: Health Check - test-processor! 3.0.0", await service.Client.GetStringAsync("/health"));

                var response = await service.Client.GetAsync("/throwmockexception/Exception");
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal("test-processor, 3.0.0", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["Source"]);
                // The thrown exception must give exactly one entry in error-test-processor, and
                // that entry's stackTrace must contain the exception message.
                Assert.Contains("TEST Exception Message", (string)Assert.Single(await service.Search("error-test-processor"))["stackTrace"]);
            }
        }
    }
}
