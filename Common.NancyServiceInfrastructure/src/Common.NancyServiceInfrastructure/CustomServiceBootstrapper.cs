/*
 * Sets up the Nancy bootstrapper for one service. The constructor stores the service name,
 * Elasticsearch URI, registrar, registration configuration and request-logging flag. The container
 * setup then hands the registrar and configuration to TinyIoC, so the modules and the error
 * handler receive them through their constructors.
 */
using System;
using Common.ServiceInfrastructure;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Service;
using Common.Support.JsonConversion;
using Nancy;
using Nancy.ErrorHandling;
using Nancy.TinyIoc;
using Newtonsoft.Json;

namespace Common.NancyServiceInfrastructure
{
    public class CustomServiceBootstrapper : CustomBootstrapperBase
    {
        private readonly IServiceRegistrar _serviceRegistrar;
        private readonly IServiceRegistrationConfiguration _serviceRegistrationConfiguration;

        protected override string ServiceName { get; }

        public CustomServiceBootstrapper(string serviceName, Uri elasticSearchUri, IServiceRegistrar serviceRegistrar, IServiceRegistrationConfiguration serviceRegistrationConfiguration, bool logBeforeAndAfterRequests = true)
        {
            this.ServiceName = serviceName;
            this.ElasticSearchUri = elasticSearchUri;
            this._serviceRegistrar = serviceRegistrar;
            this.LogBeforeAndAfterRequests = logBeforeAndAfterRequests;
            this._serviceRegistrationConfiguration = serviceRegistrationConfiguration;
        }

        protected override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
            // Base setup runs first and these registrations are added after it. The registrar and
            // configuration are registered as the given instances, so every resolve returns those
            // same objects.
            base.ConfigureApplicationContainer(container);
            container.Register<IServiceRegistrar>(_serviceRegistrar);
            container.Register<IServiceRegistrationConfiguration>(_serviceRegistrationConfiguration);
            // JsonSerializer now resolves to CustomJsonSerializer, and one shared instance serves
            // the whole application.
            container.Register<JsonSerializer, CustomJsonSerializer>().AsSingleton();
            // Adds InternalServerErrorHandler as a status code handler, so 500 and 400 responses
            // are rebuilt as JSON error bodies.
            container.Register<IStatusCodeHandler, InternalServerErrorHandler>();
        }
    }
}
