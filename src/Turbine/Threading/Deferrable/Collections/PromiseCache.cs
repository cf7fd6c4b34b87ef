using System;
using System.Collections.Generic;


namespace Turbine.Threading.Deferrable.Collections
{
    /// <summary>
    /// Implementation of <see cref="IPromiseCache{TKey}"/>.
    /// </summary>
    public class PromiseCache<TKey> : IPromiseCache<TKey>
    {
        #region Initialization

        /// <summary>
        /// This initializer is always overwritten by the constructors.
        /// </summary>
        private IDictionary<TKey, IPromise> promises = new Dictionary<TKey, IPromise>();


        public PromiseCache()
        {
            promises = new Dictionary<TKey, IPromise>();
        }

        public PromiseCache(IEqualityComparer<TKey> keyComparer)
        {
            promises = new Dictionary<TKey, IPromise>(keyComparer);
        }

        #endregion

        #region IPromiseCache<TKey>

        /// <summary>
        /// Gets count of the promises within cache.
        /// </summary>
        public int Count => promises.Count;

        /// <summary>
        /// Gets all the keys in the cache.
        /// </summary>
        public ICollection<TKey> Keys => promises.Keys;

        /// <summary>
        /// Gets all the promises in the cache.
        /// </summary>
        public ICollection<IPromise> Values => promises.Values;


        /// <summary>
        /// Returns true if cache contains promise for the specified <paramref name="key"/>.
        /// </summary>
        public bool Contains(TKey key)
        {
            return promises.ContainsKey(key);
        }

        /// <summary>
        /// Returns existing promise associated with the <paramref name="key"/> if any; otherwise the new promise
        /// is created using <paramref name="factory"/> and <paramref name="removeOnComplete"/> callback.
        /// </summary>
        public IPromise Get(TKey key, Func<IPromise> factory, bool removeOnComplete = true)
        {
            Guard.Argument.IsNotNull(factory, nameof(factory));

            IPromise promise = null;
            // Lookup and insert are not synchronized, so the cache is intended for use from one
            // thread.
            if (!promises.TryGetValue(key, out promise))
            {
                // Only a pending promise is stored; a factory returning a completed promise is
                // called again on every Get for that key.
                promise = factory();
                Add(key, promise, removeOnComplete);
            }

            return promise;
        }

        /// <summary>
        /// Adds promise to the cache under specified <paramref name="key"/>.
        /// </summary>
        /// <remarks>If <paramref name="promise"/> is already completed, it's not added to the cache.</remarks>
        public void Add(TKey key, IPromise promise, bool removeOnComplete = true)
        {
            Guard.Argument.IsNotNull(promise, nameof(promise));

            // Skipping completed promises keeps removeOnComplete from removing the entry during
            // Add itself, since Always may fire synchronously.
            if (promise.IsCompleted)
                return;

            // Dictionary.Add throws if the key is already present, so callers must check Contains
            // or use Get.
            promises.Add(key, promise);
            if (removeOnComplete)
                promise.Always(exc => Remove(key));
        }

        /// <summary>
        /// Removes promise from the cache.
        /// </summary>
        public void Remove(TKey key)
        {
            promises.Remove(key);
        }

        /// <summary>
        /// Removes all promises from the cache.
        /// </summary>
        public void Clear()
        {
            promises.Clear();
        }


        public IEnumerator<KeyValuePair<TKey, IPromise>> GetEnumerator()
        {
            return promises.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return promises.GetEnumerator();
        }

        #endregion
    }
}
