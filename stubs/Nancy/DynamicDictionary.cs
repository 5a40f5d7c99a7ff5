// Stand-in for Nancy: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nancy
{
    public class DynamicDictionary
    {
        private readonly Dictionary<string, DynamicDictionaryValue> _values = new Dictionary<string, DynamicDictionaryValue>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get => _values.TryGetValue(name, out var value) ? value : new DynamicDictionaryValue(null);
            set => _values[name] = new DynamicDictionaryValue(value);
        }

        public int Count => _values.Count;

        public IEnumerable<DynamicDictionaryValue> Values => _values.Values;

        public IDictionary<string, object> ToDictionary()
        {
            return _values.ToDictionary(pair => pair.Key, pair => pair.Value.Value);
        }
    }
}
