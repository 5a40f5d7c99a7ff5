/*
 * Starts one example host: the first argument is the listen URL, the second the Elasticsearch URI,
 * and a third argument of "processor" picks the processor name and bootstrapper. Both variants
 * share one in-memory registrar and configuration.
 */
using System;
using System.Threading;
using Common.NancyServiceInfrastructure;
using Nancy;
using Nancy.Hosting.Self;
using ServiceHost;

// Fewer than two arguments throws here when args is indexed.
var url = new Uri(args[0]);
var elasticSearchUri = new Uri(args[1]);
var isProcessor = args.Length > 2 && args[2] == "processor";
var configuration = new RegistrationConfiguration(isProcessor ? "example-processor" : "example-service", "1.0.0");
var registrar = new MemoryRegistrar();
DefaultNancyBootstrapper bootstrapper = isProcessor
    ? new CustomProcessorBootstrapper(configuration.ServiceName, elasticSearchUri, registrar, configuration)
    : new CustomServiceBootstrapper(configuration.ServiceName, elasticSearchUri, registrar, configuration);
using (var host = new NancyHost(bootstrapper, url))
{
    host.Start();
    Console.WriteLine($"{configuration.ServiceName} listening on {url}");
    // The listener serves requests on other threads, so the main thread sleeps forever to keep the
    // process alive.
    Thread.Sleep(Timeout.Infinite);
}
