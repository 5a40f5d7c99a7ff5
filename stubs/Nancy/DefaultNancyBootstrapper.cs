// Stand-in for Nancy: only what this project calls.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Nancy.Bootstrapper;
using Nancy.Configuration;
using Nancy.ErrorHandling;
using Nancy.TinyIoc;
using Nancy.ViewEngines;

namespace Nancy
{
    public class DefaultNancyBootstrapper
    {
        private readonly TinyIoCContainer _container = new TinyIoCContainer();
        private readonly INancyEnvironment _environment = new DefaultNancyEnvironment();
        private readonly Pipelines _pipelines = new Pipelines();
        private Type[] _moduleTypes;

        internal void Initialise()
        {
            Configure(_environment);
            _container.Register<IViewFactory, DefaultViewFactory>();
            ConfigureApplicationContainer(_container);
            ApplicationStartup(_container, _pipelines);
            _moduleTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == "Nancy"))
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(NancyModule)) && !type.IsAbstract)
                .ToArray();
        }

        public virtual void Configure(INancyEnvironment environment)
        {
        }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
        }

        protected virtual void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
        {
        }

        internal async Task<NancyContext> HandleRequest(Request request)
        {
            var context = new NancyContext { Request = request, Environment = _environment };
            var pipelines = _pipelines.Copy();
            // The application container is passed here, whereas Nancy gives RequestStartup a
            // per-request child container.
            RequestStartup(_container, pipelines, context);
            try
            {
                context.Response = pipelines.BeforeRequest.Items.Select(item => item(context)).FirstOrDefault(response => response != null)
                    ?? await Dispatch(context);
                pipelines.AfterRequest.Items.ForEach(item => item(context));
            }
            catch (Exception ex)
            {
                var result = pipelines.OnError.Items.Select(item => (object)item(context, ex)).FirstOrDefault(response => response != null);
                if (result == null)
                {
                    context.Items["ERROR_EXCEPTION"] = new RequestExecutionException(ex);
                }
                context.Response = ToResponse(result ?? HttpStatusCode.InternalServerError);
            }
            var statusCode = context.Response.StatusCode;
            if (_container.IsRegistered(typeof(IStatusCodeHandler)))
            {
                var handler = (IStatusCodeHandler)_container.Resolve(typeof(IStatusCodeHandler));
                if (handler.HandlesStatusCode(statusCode, context))
                {
                    handler.Handle(statusCode, context);
                }
            }
            return context;
        }

        private async Task<Response> Dispatch(NancyContext context)
        {
            // Routes match only on the whole literal path, ignoring case and a trailing slash;
            // Nancy also matches patterns with captured segments and fills the parameters from
            // them.
            var path = context.Request.Path.TrimEnd('/');
            var routes = _moduleTypes
                .Select(type => (NancyModule)_container.Resolve(type))
                .SelectMany(module => module.Routes.Select(route => (Module: module, Route: route)))
                .Where(pair => string.Equals(pair.Route.Path, path, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Only the exact method is looked up, so a HEAD request finds no GET route here,
            // whereas Nancy answers HEAD from the GET route.
            var match = routes.FirstOrDefault(pair => pair.Route.Method == context.Request.Method);
            if (match.Module == null)
            {
                var isPreflight = context.Request.Method == "OPTIONS" && routes.Any();
                return new Response { StatusCode = isPreflight ? HttpStatusCode.OK : HttpStatusCode.NotFound };
            }
            match.Module.Request = context.Request;
            return ToResponse(await match.Route.Action(context.Parameters));
        }

        private static Response ToResponse(object result)
        {
            switch (result)
            {
                case Response response:
                    return response;
                case HttpStatusCode statusCode:
                    return new Response { StatusCode = statusCode };
                default:
                    // Other results are written through ToString with no content type; Nancy would
                    // turn a model into a response through content negotiation.
                    var bytes = Encoding.UTF8.GetBytes(result.ToString());
                    return new Response { Contents = stream => stream.Write(bytes, 0, bytes.Length) };
            }
        }
    }
}
