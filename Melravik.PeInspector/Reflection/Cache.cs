using System;
using System.Collections.Concurrent;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Values by key, each created by the factory on its first lookup and kept. Safe for
    /// concurrent lookups: the factory runs once per key, and other keys do not wait for it.
    /// </summary>
    internal class Cache<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Lazy<TValue>> _values = new ConcurrentDictionary<TKey, Lazy<TValue>>();
        private readonly Func<TKey, TValue> _factory;

        public Cache(Func<TKey, TValue> factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");
            _factory = factory;
        }

        public TValue this[TKey key]
        {
            get { return _values.GetOrAdd(key, k => new Lazy<TValue>(() => _factory(k))).Value; }
        }
    }
}
