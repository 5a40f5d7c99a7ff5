/*
 * Hosts one service per test. It starts the local Elasticsearch server and a Nancy self host on
 * two free loopback ports, builds the bootstrapper from the Elasticsearch address, and aims Client
 * at the host. Search reads back the documents of one index, and Dispose stops the host before the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common.NancyServiceInfrastructure;
using Common.ServiceInfrastructure.Service;
using Elasticsearch;
using Nancy;
using Nancy.Hosting.Self;
using Newtonsoft.Json.Linq;
using ServiceHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    public sealed class TestService : IDisposable
    {
        private readonly ElasticsearchServer _elasticsearch;
        private readonly NancyHost _host;
        private readonly Uri _elasticsearchUri = new Uri($"http://127.0.0.1:{FreePort()}/");

        public TestService(Func<Uri, DefaultNancyBootstrapper> createBootstrapper)
        {
            // Elasticsearch is started before the host, so it is already listening when the host
            // serves requests.
            _elasticsearch = new ElasticsearchServer(_elasticsearchUri.ToString());
            var baseUri = new Uri($"http://127.0.0.1:{FreePort()}/");
            _host = new NancyHost(createBootstrapper(_elasticsearchUri), baseUri);
            _host.Start();
            Client = new HttpClient { BaseAddress = baseUri };
        }

        public HttpClient Client { get; }

        public static TestService ForService(IServiceRegistrar registrar = null, bool logBeforeAndAfterRequests = true)
        {
            return new TestService(elasticSearchUri => new CustomServiceBootstrapper("test-service", elasticSearchUri,
                registrar ?? new MemoryRegistrar(), new RegistrationConfiguration("test-service", "2.0.0"), logBeforeAndAfterRequests));
        }

        public async Task<List<JToken>> Search(string index)
        {
            // This call goes straight to the Elasticsearch address, not through Client, whose base
            // address is the service.
            var response = await new HttpClient().GetAsync(new Uri(_elasticsearchUri, index + "/_search"));
            // An index that was never written answers 404, which is returned as an empty list so
            // tests can assert on it.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return new List<JToken>();
            }
            // Returns each hit's _source, the stored document, in the order the server lists them.
            return JObject.Parse(await response.Content.ReadAsStringAsync())["hits"]["hits"].Select(hit => hit["_source"]).ToList();
        }

        public void Dispose()
        {
            _host.Dispose();
            _elasticsearch.Dispose();
        }

        /// <summary>
        /// Port 0 makes the OS pick a free loopback port, which is read back and released for the
        /// caller to bind.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
