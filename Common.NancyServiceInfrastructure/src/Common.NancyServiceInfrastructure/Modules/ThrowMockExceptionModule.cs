/*
 * Provides test GET endpoints under /throwmockexception. Each endpoint throws a different
 * exception type, so the error handling for each one can be triggered on demand.
 */
using System;
using Common.Support.ErrorHandling;
using Common.Support.ErrorHandling.Exceptions;
using Nancy;

namespace Common.NancyServiceInfrastructure.Modules
{
    public class ThrowMockExceptionModule : NancyModule
    {
        public ThrowMockExceptionModule() : base("/throwmockexception")
        {
            Get("/GeneralServiceException", args =>
            {
                // Carries a fully filled ServiceErrorResponse with the machine name, request path
                // and the current local time. The other two endpoints throw only messages.
                throw new GeneralServiceException(
                    new ServiceErrorResponse()
                    {
                        DebugMessage = "TEST Debug Message",
                        FriendlyMessage = "TEST Friendly Message",
                        MachineName = Environment.MachineName,
                        Request = Request.Path,
                        Source = "TEST",
                        Timestamp = DateTime.Now
                    });
            });

            Get("/Exception", args =>
            {
                // A plain Exception with no service error details attached.
                throw new Exception("TEST Exception Message");
            });

            Get("/SimpleFriendlyException", args =>
            {
                // The first argument fills the friendly message and the second the debug message,
                // matching the text each one passes.
                throw new SimpleFriendlyException("TEST Friendly Message", "TEST Debug Message");
            });
        }
    }
}
