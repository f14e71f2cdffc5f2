/*
 * Every read, write and enumeration goes to one inner dictionary, which is the only state besides
 * the factory. Only the indexer's getter calls the factory, so a value is made lazily the first
 * time its key is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A dictionary whose indexer creates the value of a missing key with the factory, stores it
    /// and returns it, so that every lookup of one key gives the same value. The other members
    /// behave as a plain dictionary's: TryGetValue and ContainsKey create nothing.
    /// </summary>
    internal class CachedLookupTable<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _table = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Called at most once per key while the key stays in the table; after Remove or Clear, the
        /// next read through the indexer calls it again and caches a fresh value.
        /// </summary>
        private readonly Func<TKey, TValue> _factory;

        public CachedLookupTable(Func<TKey, TValue> factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");
            _factory = factory;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                // The factory runs before Add, so if it throws, nothing is stored and the next
                // read of that key tries again.
                if (!_table.TryGetValue(key, out value))
                {
                    value = _factory(key);
                    _table.Add(key, value);
                }
                return value;
            }
            // Inserts or overwrites without calling the factory, so a value can be seeded or
            // replaced before any read of its key.
            set { _table[key] = value; }
        }

        public ICollection<TKey> Keys
        {
            get { return _table.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _table.Values; }
        }

        public int Count
        {
            get { return _table.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Unlike the indexer's setter, this throws ArgumentException when the key is already
        /// present, including one the factory has already created.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            _table.Add(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_table).Add(item);
        }

        public void Clear()
        {
            _table.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_table).Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            return _table.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_table).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _table.GetEnumerator();
        }

        public bool Remove(TKey key)
        {
            return _table.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_table).Remove(item);
        }

        /// <summary>
        /// A missing key gives false and the default of TValue, and the table stays unchanged.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return _table.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
