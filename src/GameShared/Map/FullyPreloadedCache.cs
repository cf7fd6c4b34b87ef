using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace GameShared.Map
{
    /// <summary>
    /// A cache that holds every value in memory: values are added up front and never loaded, so
    /// Get resolves at once, and fails for a key that was never added.
    /// </summary>
    public class FullyPreloadedCache<K, V> : IDeferredObjectCache<K, V>
    {
        private readonly Dictionary<K, V> entries = new Dictionary<K, V>();

        public IPromise<V> Get(K key)
        {
            V value;
            if (!TryGetCached(key, out value))
            {
                return Promise<V>.FromException(new KeyNotFoundException(string.Format("No preloaded entry for key: {0}", key)));
            }
            return Promise<V>.FromValue(value);
        }

        public void Add(K key, V value)
        {
            lock (entries)
            {
                entries.Add(key, value);
            }
        }

        public bool Remove(K key)
        {
            lock (entries)
            {
                return entries.Remove(key);
            }
        }

        public bool TryGetCached(K key, out V value)
        {
            lock (entries)
            {
                return entries.TryGetValue(key, out value);
            }
        }

        public IEnumerable<KeyValuePair<K, V>> GetAllCachedEntries()
        {
            lock (entries)
            {
                return new List<KeyValuePair<K, V>>(entries);
            }
        }
    }
}
