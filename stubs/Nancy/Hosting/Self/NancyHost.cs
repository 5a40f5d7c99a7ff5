// Stand-in for Nancy: only what this project calls. Serves HTTP with HttpListener.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly DefaultNancyBootstrapper _bootstrapper;
        private readonly HttpListener _listener = new HttpListener();

        public NancyHost(DefaultNancyBootstrapper bootstrapper, params Uri[] baseUris)
        {
            _bootstrapper = bootstrapper;
            foreach (var baseUri in baseUris)
            {
                _listener.Prefixes.Add(baseUri.ToString().TrimEnd('/') + "/");
            }
        }

        public void Start()
        {
            // Initialisation happens only on Start here, whereas Nancy's NancyHost initialises the
            // bootstrapper in its constructor.
            _bootstrapper.Initialise();
            _listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                var listenerContext = await _listener.GetContextAsync();
                _ = Task.Run(() => Serve(listenerContext));
            }
        }

        private async Task Serve(HttpListenerContext listenerContext)
        {
            var output = listenerContext.Response;
            try
            {
                var input = listenerContext.Request;
                var body = new MemoryStream();
                await input.InputStream.CopyToAsync(body);
                body.Position = 0;
                var headers = input.Headers.AllKeys.ToDictionary(key => key, key => input.Headers[key], StringComparer.OrdinalIgnoreCase);
                var request = new Request(input.HttpMethod, input.Url, body, headers, input.RemoteEndPoint.Address.ToString());
                var response = (await _bootstrapper.HandleRequest(request)).Response;
                var content = new MemoryStream();
                response.Contents(content);
                output.StatusCode = (int)response.StatusCode;
                output.ContentType = response.ContentType;
                foreach (var header in response.Headers)
                {
                    output.Headers[header.Key] = header.Value;
                }
                output.ContentLength64 = content.Length;
                output.OutputStream.Write(content.ToArray(), 0, (int)content.Length);
            }
            catch
            {
                output.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                output.Close();
            }
        }
    }
}
