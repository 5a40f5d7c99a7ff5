// Stand-in for Nancy: only what this project calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nancy
{
    public abstract class NancyModule
    {
        private readonly string _modulePath;

        protected NancyModule(string modulePath)
        {
            _modulePath = modulePath;
        }

        public Request Request { get; set; }

        internal List<(string Method, string Path, Func<object, Task<object>> Action)> Routes { get; } = new List<(string, string, Func<object, Task<object>>)>();

        public void Get(string path, Func<dynamic, object> action)
        {
            AddRoute("GET", path, args => Task.FromResult(action(args)));
        }

        public void Get<T>(string path, Func<dynamic, Task<T>> action)
        {
            AddRoute("GET", path, async args => await action(args));
        }

        public void Post<T>(string path, Func<dynamic, Task<T>> action)
        {
            AddRoute("POST", path, async args => await action(args));
        }

        private void AddRoute(string method, string path, Func<object, Task<object>> action)
        {
            Routes.Add((method, _modulePath.TrimEnd('/') + (path == "/" ? string.Empty : path), action));
        }
    }
}
