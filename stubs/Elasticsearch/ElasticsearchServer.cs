// Stand-in for an Elasticsearch 7 server (none can be had here): keeps indexes in memory and answers what NEST 7.17.5 sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elasticsearch
{
    public class ElasticsearchServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Dictionary<string, JToken>> _indexes = new Dictionary<string, Dictionary<string, JToken>>();

        public ElasticsearchServer(string url)
        {
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var request = context.Request;
                var (statusCode, answer) = Answer(request.HttpMethod, request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries), new StreamReader(request.InputStream).ReadToEnd());
                var body = answer == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = statusCode;
                context.Response.ContentType = "application/json; charset=UTF-8";
                context.Response.Headers["X-Elastic-Product"] = "Elasticsearch";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private (int, object) Answer(string method, string[] path, string body)
        {
            lock (_indexes)
            {
                if (path.Length == 0)
                {
                    return (200, new { name = "stand-in", cluster_name = "elasticsearch", version = new { number = "7.17.0", build_flavor = "default" }, tagline = "You Know, for Search" });
                }
                var index = path[0];
                _indexes.TryGetValue(index, out var documents);
                if (path.Length == 1 && method == "HEAD")
                {
                    return (documents == null ? 404 : 200, null);
                }
                if (path.Length == 1 && method == "PUT")
                {
                    // An existing index is replaced by an empty one here, whereas Elasticsearch
                    // refuses to create an index that already exists.
                    _indexes[index] = new Dictionary<string, JToken>();
                    return (200, new { acknowledged = true, shards_acknowledged = true, index });
                }
                if (path.Length > 1 && path[1] == "_doc" && (method == "POST" || method == "PUT"))
                {
                    documents = documents ?? (_indexes[index] = new Dictionary<string, JToken>());
                    var id = path.Length > 2 ? path[2] : Guid.NewGuid().ToString("N");
                    documents[id] = JToken.Parse(body);
                    // Always answers 201 with version 1 and "created", even when an id is
                    // overwritten; Elasticsearch then answers "updated" with a higher version.
                    return (201, new { _index = index, _id = id, _version = 1, result = "created" });
                }
                if (documents == null)
                {
                    return (404, new { error = new { type = "index_not_found_exception", index }, status = 404 });
                }
                if (path.Length == 2 && path[1] == "_search")
                {
                    // The request body is ignored, so every document of the index is returned with
                    // no query, paging or scoring.
                    var hits = documents.Select(document => new { _index = index, _id = document.Key, _source = document.Value }).ToList();
                    return (200, new { hits = new { total = new { value = hits.Count, relation = "eq" }, hits } });
                }
                return (400, new { error = new { type = "illegal_argument_exception" }, status = 400 });
            }
        }
    }
}
