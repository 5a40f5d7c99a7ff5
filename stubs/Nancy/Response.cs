// Stand-in for Nancy: only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Nancy
{
    public class Response : IDisposable
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public string ContentType { get; set; } = "text/html";
        public Action<Stream> Contents { get; set; } = stream => { };

        public void Dispose()
        {
        }
    }
}
