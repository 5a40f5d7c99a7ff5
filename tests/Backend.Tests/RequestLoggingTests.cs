/*
 * Checks what a service writes to Elasticsearch: request entries go to the index named after the
 * service, and error entries go to error- plus that name. Each test starts its own service and
 * server, so both indexes start empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests
{
    public class RequestLoggingTests
    {
        [Fact]
        public async Task Requests_are_logged_with_the_geolocation_of_a_form_field()
        {
            using (var service = TestService.ForService())
            {
                await service.Client.GetAsync("/health");
                await service.Client.GetAsync("/nowhere");
                await service.Client.PostAsync("/nowhere", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["name"] = "test",
                    ["position"] = "{\"latitude\":52.37,\"longitude\":4.89}"
                }));

                var entries = await service.Search("test-service");
                // /health was requested first but is missing, so health checks are not logged; the
                // remaining entries are expected in request order.
                Assert.Equal(new[] { "GET /nowhere", "POST /nowhere" }, entries.Select(e => $"{e["method"]} {e["path"]}"));
                // A request without a position field still has a geoLocation, with latitude 0.
                Assert.Equal(0, (double)entries[0]["geoLocation"]["lat"]);
                // The position form field, a JSON object with latitude and longitude, becomes the
                // geoLocation: here 52.37 and 4.89.
                Assert.Equal(52.37, (double)entries[1]["geoLocation"]["lat"]);
                Assert.Equal(4.89, (double)entries[1]["geoLocation"]["lon"]);
                // The client calls over loopback, so the logged host address is 127.0.0.1.
                Assert.Equal("127.0.0.1", (string)entries[1]["userHostAddress"]);
            }
        }

        [Fact]
        public async Task A_response_other_than_200_is_logged_with_its_status_code()
        {
            using (var service = TestService.ForService())
            {
                await service.Client.GetAsync("/health");
                await service.Client.GetAsync("/nowhere");

                // Only the 404 from /nowhere is logged as an error; the 200 from /health is not.
                var entry = Assert.Single(await service.Search("error-test-service"));
                Assert.Equal("/nowhere", (string)entry["path"]);
                Assert.Equal(404, (int)entry["statusCode"]);
            }
        }

        [Fact]
        public async Task An_exception_is_logged_with_its_stack_trace()
        {
            using (var service = TestService.ForService())
            {
                await service.Client.GetAsync("/throwmockexception/Exception");

                var entry = Assert.Single(await service.Search("error-test-service"));
                Assert.Contains("TEST Exception Message", (string)entry["stackTrace"]);
            }
        }

        [Fact]
        public async Task Without_request_logging_only_exceptions_are_logged()
        {
            using (var service = TestService.ForService(logBeforeAndAfterRequests: false))
            {
                await service.Client.GetAsync("/nowhere");
                await service.Client.GetAsync("/throwmockexception/Exception");

                // With logging before and after requests off, no request entry is written.
                Assert.Empty(await service.Search("test-service"));
                // Assert.All also passes on an empty list, so this only checks that the 404 from
                // /nowhere was not logged as an error.
                Assert.All(await service.Search("error-test-service"), entry => Assert.Equal("/throwmockexception/Exception", (string)entry["path"]));
            }
        }
    }
}
