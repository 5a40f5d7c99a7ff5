// Stand-in for Nancy: only what this project calls.
using System.Collections.Generic;
using Nancy.Configuration;

namespace Nancy
{
    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
        public dynamic Parameters { get; set; } = new DynamicDictionary();
        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
        public INancyEnvironment Environment { get; set; }
    }
}
