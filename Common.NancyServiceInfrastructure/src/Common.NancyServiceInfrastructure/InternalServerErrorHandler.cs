/*
 * Turns 500 and 400 responses into a JSON ServiceErrorResponse. Handle first looks for the
 * original exception in the context items. If none is found, it falls back to a generic exception.
 * It reads the request body only to record whether content was sent. It then replaces
 * context.Response with a JSON response whose status is forced to 500. The registration
 * configuration supplies the Source text.
 */
using System;
using System.IO;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.Support.ErrorHandling;
using Nancy;
using Nancy.ErrorHandling;
using Nancy.Responses;
using Nancy.ViewEngines;

namespace Common.NancyServiceInfrastructure
{
    public class InternalServerErrorHandler : DefaultViewRenderer, IStatusCodeHandler
    {
        private readonly IServiceRegistrationConfiguration _serviceRegistrationConfiguration;

        public InternalServerErrorHandler(IViewFactory factory, IServiceRegistrationConfiguration serviceRegistrationConfiguration) : base(factory)
        {
            _serviceRegistrationConfiguration = serviceRegistrationConfiguration;
        }

        public bool HandlesStatusCode(HttpStatusCode statusCode, NancyContext context)
        {
            // BadRequest is claimed here as well, but Handle always sets the status to
            // InternalServerError, so a handled 400 goes out as 500.
            return statusCode == HttpStatusCode.InternalServerError || statusCode == HttpStatusCode.BadRequest;
        }

        public void Handle(HttpStatusCode statusCode, NancyContext context)
        {
            Exception ex = null;
            if (context.Items != null && context.Items.Count > 0)
            {
                // "ERROR_EXCEPTION" wins over "ERROR_TRACE". Either item is read as a
                // RequestExecutionException, and its inner exception is the one reported, so the
                // client sees the message of the exception the route actually threw.
                if (context.Items.ContainsKey("ERROR_EXCEPTION"))
                {
                    ex = ((RequestExecutionException)context.Items["ERROR_EXCEPTION"])?.InnerException;
                }
                else if (context.Items.ContainsKey("ERROR_TRACE"))
                {
                    ex = ((RequestExecutionException)context.Items["ERROR_TRACE"])?.InnerException;
                }
            }

            // Guarantees a non-null exception, so the message lookups below always have something
            // to read.
            if (ex == null)
            {
                ex = new Exception("Unknown error - could not get exception from Nancy");
            }

            var body = string.Empty;
            // The body is read only to pick RequestParameterName and is never copied into the
            // response. If reading fails, body stays empty and the field reads "No Content".
            try
            {
                body = new StreamReader(context.Request.Body).ReadToEnd();
            }
            catch
            {
                // ignored - just continuing to build the error response
            }

            // FriendlyMessage and DebugMessage both take ex.Message. With a null configuration,
            // Source becomes just ", ".
            var serviceErrorResponse = new JsonResponse<ServiceErrorResponse>(
                new ServiceErrorResponse()
                {
                    FriendlyMessage = ex.Message,
                    DebugMessage = ex.Message,
                    Request = $"{context.Request.Method} {context.Request.Url}",
                    RequestParameterName = string.IsNullOrEmpty(body) ? "No Content" : "Content",
                    Timestamp = DateTime.Now,
                    Source = $"{_serviceRegistrationConfiguration?.ServiceName}, {_serviceRegistrationConfiguration?.ServiceVersion}"
                } ,
                new DefaultJsonSerializer(context.Environment),
                context.Environment);
            serviceErrorResponse.StatusCode = HttpStatusCode.InternalServerError;

            using (var serviceResponse = serviceErrorResponse)
            {
                context.Response = serviceResponse;
            }
        }
    }
}
