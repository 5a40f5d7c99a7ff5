/*
 * Extends Nancy's default bootstrapper so that services built on it get diagnostics, tracing, CORS
 * headers and Elasticsearch logging of requests and failures. The error hook is always attached at
 * application startup, but the before and after request hooks are attached only when
 * LogBeforeAndAfterRequests is true. All three logging hooks read the protected ElasticSearchUri
 * field and build their own client. Requests go to an index named after the service, while non-OK
 * responses and unhandled exceptions go to "error-" plus that name; each index is created with an
 * automapped mapping when the existence check fails or reports it missing.
 */
using System;
using System.Linq;
using Common.ServiceInfrastructure;
using Common.ServiceInfrastructure.Logging;

using Nancy;
using Nancy.Bootstrapper;
using Nancy.Configuration;
using Nancy.TinyIoc;

using Newtonsoft.Json;

using Nest;

namespace Common.NancyServiceInfrastructure
{
    public abstract class CustomBootstrapperBase : DefaultNancyBootstrapper
    {
        /// <summary>
        /// Used directly as the request index name and as the suffix of the error index, so
        /// "orders" gives "orders" and "error-orders".
        /// </summary>
        protected abstract string ServiceName { get; }

        protected Uri ElasticSearchUri;
        /// <summary>
        /// Read only in ApplicationStartup, so changing it afterwards does not add or remove the
        /// request logging hooks.
        /// </summary>
        protected bool LogBeforeAndAfterRequests;

        public override void Configure(INancyEnvironment environment)
        {
            // Enabled traces, exception details and interactive diagnostics
            environment.AddValue(new Nancy.Diagnostics.DiagnosticsConfiguration(
                true, Environment.GetEnvironmentVariable("NANCY_DIAGNOSTICS_PASSWORD"), "dash", "VDSDash", 5,
                Nancy.Cryptography.CryptographyConfiguration.Default));
            environment.AddValue(new TraceConfiguration(true, true));
            base.Configure(environment);
        }

        /// <summary>
        /// Runs once per application, so these hooks apply to every request.
        /// </summary>
        protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
            if (LogBeforeAndAfterRequests)
            {
                pipelines.BeforeRequest += OnBeforeRequest;
                pipelines.AfterRequest += OnAfterRequest;
            }
            pipelines.OnError += OnError;

            base.ApplicationStartup(container, pipelines);
        }

        protected override void RequestStartup(
            TinyIoCContainer container,
            IPipelines pipelines,
            NancyContext context)
        {
            base.RequestStartup(container, pipelines, context);

            // This hook is added per request and runs after the route has produced a response.
            // Headers are added only when the request carries Origin. A preflight OPTIONS request
            // also gets the allowed methods, and gets the fixed header list only if it sent
            // Access-Control-Request-Headers, whatever headers it asked for.
            pipelines.AfterRequest += ctx => {
                if (ctx.Request.Headers.Keys.Contains("Origin"))
                {
                    ctx.Response.Headers["Access-Control-Allow-Origin"] = "*";
                    if (ctx.Request.Method == "OPTIONS")
                    {
                        ctx.Response.Headers["Access-Control-Allow-Methods"] =
                            "GET, POST, PUT, DELETE, OPTIONS";
                        if (ctx.Request.Headers.Keys.Contains("Access-Control-Request-Headers"))
                        {
                            ctx.Response.Headers["Access-Control-Allow-Headers"] =
                                "Authorization, Accept, Origin, Content-type";
                        }
                    }
                }
            };
        }

        private void OnAfterRequest(NancyContext context)
        {
            // This is a substring match, so any path containing "/health", such as
            // "/api/healthcheck", is also skipped.
            if (context.Request.Path.Contains("/health") ||
                context.Request.Path.Contains("/reregister"))
            {
                return;
            }
            // Any status other than 200 is logged, including 201, 204 and 304.
            if (context.Response.StatusCode != HttpStatusCode.OK)
            {
                // Route parameters are stored as JSON. A null Parameters skips ToDictionary and
                // serializes to the text "null".
                var data = JsonConvert.SerializeObject(context.Parameters?.ToDictionary());
                var err = new ErrorResponseLogEntry
                {
                    Path = context.Request.Path,
                    Method = context.Request.Method,
                    Parameters = data,
                    UserHostAddress = context.Request.UserHostAddress,
                    Timestamp = DateTime.Now,
                    StatusCode = (int)context.Response.StatusCode
                };
                var indexName = $"error-{ServiceName}";
                var client = new ElasticClient(new ConnectionSettings(ElasticSearchUri));
                ExistsResponse existsResponse = null;
                // A failed existence check is swallowed and leaves the response null, which leads
                // to a create attempt. The create result is not checked, so indexing is attempted
                // either way.
                try
                {
                    existsResponse = client.Indices.Exists(new IndexExistsRequest(indexName));
                }
                catch
                {
                }
                if (existsResponse == null || !existsResponse.Exists)
                {
                    client.Indices.Create(indexName,
                        index => index.Mappings(ms => ms.Map<ErrorResponseLogEntry>(x => x.AutoMap())));
                }
                client.Index(err, idx => idx.Index(indexName));
            }
        }

        private Response OnBeforeRequest(NancyContext context)
        {
            if (context.Request.Path.Contains("/health") ||
                context.Request.Path.Contains("/reregister"))
            {
                return null;
            }
            // The 0,0 default is kept when no form value parses as a location with a non-zero
            // latitude.
            GeoLocation geoLocation = new GeoLocation(0.0, 0.0);
            var formData = context?.Request?.Form;
            if (formData != null && formData.Count > 0)
            {
                // Every form value is tried, and a later match overwrites an earlier one, so the
                // last matching value wins.
                foreach (var formValue in context.Request.Form.Values)
                {
                    try
                    {
                        // Non-JSON text throws here. A value of "null" deserializes to null and
                        // makes the GetType call throw. Both are swallowed, so the value is
                        // skipped.
                        var deserializedFormValue = JsonConvert.DeserializeObject<GeoLocation>(formValue.Value);
                        if (deserializedFormValue.GetType() == typeof(GeoLocation) && deserializedFormValue.Latitude != 0)
                        {
                            geoLocation = deserializedFormValue;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            var req = new ServiceRequestLogEntry
            {
                Path = context.Request.Path,
                Method = context.Request.Method,
                Parameters = context.Parameters?.ToString(),
                UserHostAddress = context.Request.UserHostAddress,
                Timestamp = DateTime.Now,
                GeoLocation = geoLocation
            };
            var indexName = ServiceName;
            var client = new ElasticClient(new ConnectionSettings(ElasticSearchUri));
            ExistsResponse existsResponse = null;
            try
            {
                existsResponse = client.Indices.Exists(new IndexExistsRequest(indexName));
            }
            catch
            {
            }
            if (existsResponse == null || !existsResponse.Exists)
            {
                client.Indices.Create(indexName,
                    index => index.Mappings(ms => ms.Map<ServiceRequestLogEntry>(x => x.AutoMap())));
            }
            client.Index(req, idx => idx.Index(indexName));
            // Returning null lets Nancy carry on to the route instead of short-circuiting the
            // request.
            return null;
        }

        private dynamic OnError(NancyContext context, Exception ex)
        {
            var data = JsonConvert.SerializeObject(context.Parameters?.ToDictionary());
            var err = new ErrorResponseLogEntry
            {
                Path = context.Request.Path,
                Method = context.Request.Method,
                Parameters = data,
                UserHostAddress = context.Request.UserHostAddress,
                Timestamp = DateTime.Now,
                StackTrace = ex.ToString()
            };
            var indexName = $"error-{ServiceName}";
            var client = new ElasticClient(new ConnectionSettings(ElasticSearchUri));
            ExistsResponse existsResponse = null;
            try
            {
                existsResponse = client.Indices.Exists(new IndexExistsRequest(indexName));
            }
            catch
            {
            }
            if (existsResponse == null || !existsResponse.Exists)
            {
                client.Indices.Create(indexName,
                    index => index.Mappings(ms => ms.Map<ErrorResponseLogEntry>(x => x.AutoMap())));
            }
            // Unlike the after-request error entries, this one gets an explicit GUID document id.
            client.Index(err, idx => idx.Index(indexName).Id(Guid.NewGuid().ToString()));
            // Returning null supplies no response, leaving Nancy to produce its own error
            // response.
            return null;
        }
    }
}
