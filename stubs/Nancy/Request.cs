// Stand-in for Nancy: only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Nancy
{
    public class Request
    {
        public Request(string method, Uri url, Stream body, IDictionary<string, string> headers, string userHostAddress)
        {
            Method = method;
            Url = url;
            Body = body;
            Headers = headers;
            UserHostAddress = userHostAddress;
            Query = Parse(url.Query);
            var isForm = headers.TryGetValue("Content-Type", out var contentType) && contentType.StartsWith("application/x-www-form-urlencoded");
            // Only url-encoded bodies fill Form here; Nancy also parses multipart/form-data
            // bodies.
            Form = Parse(isForm ? new StreamReader(body).ReadToEnd() : string.Empty);
            body.Position = 0;
        }

        public string Method { get; }
        public Uri Url { get; }
        public string Path => Url.AbsolutePath;
        public Stream Body { get; }
        public IDictionary<string, string> Headers { get; }
        public string UserHostAddress { get; }
        public dynamic Query { get; }
        public dynamic Form { get; }

        private static DynamicDictionary Parse(string text)
        {
            var dictionary = new DynamicDictionary();
            var values = HttpUtility.ParseQueryString(text);
            foreach (var key in values.AllKeys)
            {
                dictionary[key ?? string.Empty] = values[key];
            }
            return dictionary;
        }
    }
}
