// Stand-in for Nancy: only what this project calls.
using System;

namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
        Pipeline<Func<NancyContext, Response>> BeforeRequest { get; set; }
        Pipeline<Action<NancyContext>> AfterRequest { get; set; }
        Pipeline<Func<NancyContext, Exception, dynamic>> OnError { get; set; }
    }
}
