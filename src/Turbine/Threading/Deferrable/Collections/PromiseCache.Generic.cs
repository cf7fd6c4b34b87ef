/*
 * Caches promises by key so that callers asking for the same key share one pending promise instead
 * of starting the work again. Get looks the key up and, only on a miss, calls the factory and
 * hands the result to Add. Add stores it and, by default, hooks the promise's completion to remove
 * the entry, so entries live only while their promise is pending. The thread-safe wrappers call
 * this class with removeOnComplete false and attach the removal themselves.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Threading.Deferrable.Collections
{
    public class PromiseCache<TKey, TPromiseType> : IPromiseCache<TKey, TPromiseType>
    {
        private IDictionary<TKey, IPromise<TPromiseType>> promises = new Dictionary<TKey, IPromise<TPromiseType>>();
        private object promisesLock = new object();

        public PromiseCache()
        {
            promises = new Dictionary<TKey, IPromise<TPromiseType>>();
        }

        /// <summary>
        /// Lets keys be matched by a custom equality; for example, a case-insensitive string
        /// comparer makes "A" and "a" share one promise.
        /// </summary>
        public PromiseCache(IEqualityComparer<TKey> keyComparer)
        {
            promises = new Dictionary<TKey, IPromise<TPromiseType>>(keyComparer);
        }

        public int Count
        {
            get { return promises.Count; }
        }

        public ICollection<TKey> Keys
        {
            get { return promises.Keys; }
        }

        public ICollection<IPromise<TPromiseType>> Values
        {
            get { return promises.Values; }
        }

        public bool Contains(TKey key)
        {
            return promises.ContainsKey(key);
        }

        public IPromise<TPromiseType> Get(TKey key, Func<IPromise<TPromiseType>> factory, bool removeOnComplete = true)
        {
            Guard.Argument.IsNotNull(factory, "factory");

            IPromise<TPromiseType> promise = null;

            // A hit returns the stored promise and never runs the factory. On a miss the new
            // promise goes through Add, so a factory result that is already completed is returned
            // but not cached.
            if (!promises.TryGetValue(key, out promise))
            {
                promise = factory();
                Add(key, promise, removeOnComplete);
            }

            return promise;
        }

        public void Add(TKey key, IPromise<TPromiseType> promise, bool removeOnComplete = true)
        {
            Guard.Argument.IsNotNull(promise, "promise");

            // Only pending promises are kept; a completed one leaves the cache unchanged.
            if (promise.IsCompleted)
            {
                return;
            }

            // Throws on a duplicate key, as Dictionary.Add does, before any completion hook is
            // attached.
            promises.Add(key, promise);

            if (removeOnComplete)
            {
                // Runs on success and on failure alike and drops the key, so a later Get calls the
                // factory again.
                promise.Always(delegate(TPromiseType _, Exception exc)
                {
                    Remove(key);
                });
            }
        }

        public void Remove(TKey key)
        {
            promises.Remove(key);
        }

        public void Clear()
        {
            promises.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, IPromise<TPromiseType>>> GetEnumerator()
        {
            return promises.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return promises.GetEnumerator();
        }
    }
}
