/*
 * Defines caches whose values arrive through promises. Get resolves a key, while TryGetCached
 * checks only what is already held, and Add, Remove and enumeration manage entries. Variants
 * accept a delegate that picks keys to unload, or write their contents through a file locator.
 */
using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace GameShared.Map
{
    public delegate IEnumerable<T> CachedObjectUnloadSelector<T>();

    public interface IDeferredObjectCache<K,V>
    {
        IPromise<V> Get(K key);

        void Add(K key, V value);

        bool Remove(K key);

        bool TryGetCached(K key, out V value);

        IEnumerable<KeyValuePair<K, V>> GetAllCachedEntries();
    }

    public interface IDelegatedUnloadCache<K, V> : IDeferredObjectCache<K, V>
    {
        void SetUnloadDelegate(CachedObjectUnloadSelector<K> unloadSelector);
    }

    public interface IWritableDeferredObjectCache<K, V> : IDeferredObjectCache<K, V>
    {
        void WriteStaticData(IFileOutputLocator locator);
    }
}
