/*
 * Boots a Nancy service that puts its processor-registration objects in the container, turns on
 * diagnostics and tracing, adds CORS headers, and writes request and error records to
 * Elasticsearch. The constructor stores the service name, the Elasticsearch address and the
 * registration objects, and the Nancy startup overrides then use them. The request and error
 * handlers each build their own ElasticClient, create the target index with an auto-mapped schema
 * when it seems to be missing, and then index one entry. Request entries go to an index named
 * after the service, and error entries go to that name with an "error-" prefix.
 */
using Common.ServiceInfrastructure;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Logging;
using Common.ServiceInfrastructure.Service;
using Common.Support.JsonConversion;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Configuration;
using Nancy.Cryptography;
using Nancy.Diagnostics;
using Nancy.ErrorHandling;
using Nancy.TinyIoc;
using Nest;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Common.NancyServiceInfrastructure
{
	public class CustomProcessorBootstrapper : CustomBootstrapperBase
	{
		private readonly Uri _elasticSearchUri;
		private readonly bool _logBeforeAndAfterRequests;
		private readonly IProcessorRegistrar _processorRegistrar;
		private readonly IProcessorRegistrationConfiguration _processorRegistrationConfiguration;
		protected override string ServiceName { get; }

		public CustomProcessorBootstrapper(string serviceName, Uri elasticSearchUri, IProcessorRegistrar processorRegistrar,
			IProcessorRegistrationConfiguration processorRegistrationConfiguration, bool logBeforeAndAfterRequests = true)
		{
			ServiceName = serviceName;
			_elasticSearchUri = elasticSearchUri;
			_logBeforeAndAfterRequests = logBeforeAndAfterRequests;
			_processorRegistrar = processorRegistrar;
			_processorRegistrationConfiguration = processorRegistrationConfiguration;
		}

		public override void Configure(INancyEnvironment environment)
		{
			// The password is read from NANCY_DIAGNOSTICS_PASSWORD each time Configure runs, so
			// changing it takes effect only after the service restarts.
			environment.AddValue(new DiagnosticsConfiguration(true, Environment.GetEnvironmentVariable("NANCY_DIAGNOSTICS_PASSWORD"), "dash", "VDSDash", 5, CryptographyConfiguration.Default)); //this enables the diagnostics URL and also the DIAGNOSTICS-SESSION
															   //this below enables logging when pipelines are called
			environment.AddValue(new TraceConfiguration(enabled: true, displayErrorTraces: false));

			// The base call runs after both values are added, so the base configuration can still
			// see or override them.
			base.Configure(environment);
		}

		protected override void ConfigureApplicationContainer(TinyIoCContainer container)
		{
			base.ConfigureApplicationContainer(container);
			// Each object is registered under its own interface and again under the base service
			// interface, so resolving either interface returns the same instance.
			container.Register(_processorRegistrar);
			container.Register(_processorRegistrationConfiguration);
			container.Register<IServiceRegistrar>(_processorRegistrar);
			container.Register<IServiceRegistrationConfiguration>(_processorRegistrationConfiguration);
			// Every resolution of JsonSerializer yields one shared CustomJsonSerializer.
			container.Register<JsonSerializer, CustomJsonSerializer>().AsSingleton();
			container.Register<IStatusCodeHandler, InternalServerErrorHandler>();
		}

		protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
		{
			// Request logging can be switched off by the constructor flag, but OnError is attached
			// in every case, so exceptions are still indexed.
			if (_logBeforeAndAfterRequests)
			{
				pipelines.BeforeRequest += OnBeforeRequest;
				pipelines.AfterRequest += OnAfterRequest; //this will log the request and index it in elasticsearch
			}
			pipelines.OnError += OnError;
			base.ApplicationStartup(container, pipelines);
		}

		protected override void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
		{
			// This hook is added per request after the base setup, so it runs late in that
			// request's after-pipeline.
			base.RequestStartup(container, pipelines, context);

			//adding the support for CORS here
			pipelines.AfterRequest.AddItemToEndOfPipeline(ctx =>
			{
				// CORS headers are added only when the request sends an Origin header, and any
				// origin is then allowed.
				if (ctx.Request.Headers.Keys.Contains("Origin"))
				{
					ctx.Response
						.Headers["Access-Control-Allow-Origin"] = "*";
					// For a preflight OPTIONS request, the allowed methods are listed, and the
					// allowed headers are added only if the client asked about headers.
					if (ctx.Request.Method == "OPTIONS")
					{
						ctx.Response
							.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, OPTIONS";
						if (ctx.Request.Headers.Keys.Contains("Access-Control-Request-Headers"))
							ctx.Response.Headers["Access-Control-Allow-Headers"] = "Authorization, Accept, Origin, Content-type";
					}
				}
			});
		}

		private dynamic OnError(NancyContext context, Exception ex)
		{
			// When Parameters is null, the null-conditional gives null, and the serializer writes
			// the text "null".
			var parameters = JsonConvert.SerializeObject(context.Parameters?.ToDictionary());
			var errorResponseLogEntry = new ErrorResponseLogEntry
			{
				Path = context.Request.Path,
				Method = context.Request.Method,
				Parameters = parameters,
				UserHostAddress = context.Request.UserHostAddress,
				Timestamp = DateTime.Now,
				StackTrace = ex.ToString()
			};
			
			string indexName = "error-" + ServiceName;
			var client = new ElasticClient(new ConnectionSettings(_elasticSearchUri));
			ExistsResponse indexExists = null;
			try
			{
				// A thrown existence check leaves indexExists null, and that is handled the same
				// way as an index that does not exist.
				indexExists = client.Indices.Exists(new IndexExistsRequest(indexName));
			}
			catch { }

			if (indexExists == null || !indexExists.Exists)
			{
				client.Indices.Create(indexName, index => index.Mappings(ms => ms.Map<ErrorResponseLogEntry>(x => x.AutoMap())));
			}

			// A fresh GUID id makes every exception a separate document.
			client.Index(errorResponseLogEntry, idx => idx.Index(indexName).Id(new Id(Guid.NewGuid().ToString())));
			// Returning null gives no response of its own, so Nancy's usual error handling still
			// produces the reply.
			return null;
		}

		private void OnAfterRequest(NancyContext context)
		{
			// This is a substring match, so any path that contains "/health" or "/reregister", for
			// example "/api/health/db", is skipped.
			if (context.Request.Path.Contains("/health") ||
				context.Request.Path.Contains("/reregister"))
				return;

			// Any status other than 200, including 201, 204 or 404, is logged as an error entry.
			if (context.Response.StatusCode != HttpStatusCode.OK)
			{
				string parameters = JsonConvert.SerializeObject(context.Parameters?.ToDictionary());
				var errorResponseLogEntry = new ErrorResponseLogEntry
				{
					Path = context.Request.Path,
					Method = context.Request.Method,
					Parameters = parameters,
					UserHostAddress = context.Request.UserHostAddress,
					Timestamp = DateTime.Now,
					StatusCode = (int)context.Response.StatusCode
				};

				string indexName = "error-" + ServiceName;
				var client = new ElasticClient(new ConnectionSettings(_elasticSearchUri));
				ExistsResponse indexExists = null;
				try
				{
					indexExists = client.Indices.Exists(new IndexExistsRequest(indexName));
				}
				catch { }

				if (indexExists == null || !indexExists.Exists)
				{
					client.Indices.Create(indexName, index => index.Mappings(ms => ms.Map<ErrorResponseLogEntry>(x => x.AutoMap())));
				}
				// No id is passed, so Elasticsearch assigns one.
				client.Index(errorResponseLogEntry, idx => idx.Index(indexName));
			}
		}

		private Response OnBeforeRequest(NancyContext context)
		{
			if (context.Request.Path.Contains("/health") ||
				context.Request.Path.Contains("/reregister"))
				return null;

			// The location stays at 0,0 unless a form value parses as a GeoLocation with a nonzero
			// latitude. The last such value wins, and values that fail to parse, or that come out
			// null so that GetType throws, are skipped by the empty catch.
			var geoLocation = new GeoLocation(0, 0);
			var form = context?.Request?.Form;
			if (form != null && form.Count > 0)
			{
				foreach (var item in form.Values)
				{
					try
					{
						var jItem = JsonConvert.DeserializeObject<GeoLocation>(item.Value);
						if (jItem.GetType() == typeof(GeoLocation) && jItem.Latitude != 0)
						{
							geoLocation = jItem;
						}
					}
					catch
					{
					}
				}
			}

			var requestLogEntry = new ServiceRequestLogEntry
			{
				Path = context.Request.Path,
				Method = context.Request.Method,
				Parameters = context.Parameters?.ToString(),
				UserHostAddress = context.Request.UserHostAddress,
				Timestamp = DateTime.Now,
				GeoLocation = geoLocation
			};
			// The plain service name keeps request entries apart from the "error-" index.
			string indexName = ServiceName;
			var client = new ElasticClient(new ConnectionSettings(_elasticSearchUri));
			ExistsResponse indexExists = null;
			try
			{
				indexExists = client.Indices.Exists(new IndexExistsRequest(indexName));
			}
			catch { }

			if (indexExists == null || !indexExists.Exists)
			{
				client.Indices.Create(indexName, index => index.Mappings(ms => ms.Map<ServiceRequestLogEntry>(x => x.AutoMap())));
			}

			client.Index(requestLogEntry, idx => idx.Index(indexName));
			// Returning null lets the request go on to its route.
			return null;
		}
	}
}
