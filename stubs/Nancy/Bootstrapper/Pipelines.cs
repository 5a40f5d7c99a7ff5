// Stand-in for Nancy: only what this project calls.
using System;

namespace Nancy.Bootstrapper
{
    public class Pipelines : IPipelines
    {
        public Pipeline<Func<NancyContext, Response>> BeforeRequest { get; set; } = new Pipeline<Func<NancyContext, Response>>();
        public Pipeline<Action<NancyContext>> AfterRequest { get; set; } = new Pipeline<Action<NancyContext>>();
        public Pipeline<Func<NancyContext, Exception, dynamic>> OnError { get; set; } = new Pipeline<Func<NancyContext, Exception, dynamic>>();

        internal Pipelines Copy()
        {
            return new Pipelines { BeforeRequest = BeforeRequest.Copy(), AfterRequest = AfterRequest.Copy(), OnError = OnError.Copy() };
        }
    }
}
