// Stand-in for Nancy: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            _registrations[typeof(RegisterType)] = () => instance;
        }

        public RegisterOptions Register<RegisterType, RegisterImplementation>() where RegisterType : class where RegisterImplementation : class, RegisterType
        {
            // Each resolve builds a new instance until AsSingleton is called, whereas TinyIoC
            // makes an interface-to-implementation registration a singleton by default.
            _registrations[typeof(RegisterType)] = () => Construct(typeof(RegisterImplementation));
            return new RegisterOptions(_registrations, typeof(RegisterType));
        }

        public object Resolve(Type type)
        {
            return _registrations.TryGetValue(type, out var factory) ? factory() : Construct(type);
        }

        internal bool IsRegistered(Type type)
        {
            return _registrations.ContainsKey(type);
        }

        private object Construct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(parameter => Resolve(parameter.ParameterType)).ToArray());
        }

        public class RegisterOptions
        {
            private readonly Dictionary<Type, Func<object>> _registrations;
            private readonly Type _registerType;

            internal RegisterOptions(Dictionary<Type, Func<object>> registrations, Type registerType)
            {
                _registrations = registrations;
                _registerType = registerType;
            }

            public RegisterOptions AsSingleton()
            {
                var instance = new Lazy<object>(_registrations[_registerType]);
                _registrations[_registerType] = () => instance.Value;
                return this;
            }
        }
    }
}
