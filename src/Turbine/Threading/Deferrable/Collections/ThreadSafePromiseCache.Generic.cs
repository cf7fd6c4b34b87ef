/*
 * Wraps another promise cache so that lookups, inserts, removals and clearing run under one lock
 * owned by the wrapper. Get and Add tell the wrapped cache to store promises with removeOnComplete
 * false. They then attach their own completion hook, which calls this class's locked Remove, so
 * removal is taken under the same lock as the insert. The wrapped cache can be supplied, or a
 * PromiseCache is built with the default or a given key comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.Threading.Deferrable.Collections
{
    public class ThreadSafePromiseCache<TKey, TPromiseType> : IPromiseCache<TKey, TPromiseType>
    {
        private IPromiseCache<TKey, TPromiseType> basePromiseCache;
        private object promisesLock = new object();

        public ThreadSafePromiseCache()
        {
            basePromiseCache = new PromiseCache<TKey, TPromiseType>();
        }

        public ThreadSafePromiseCache(IEqualityComparer<TKey> keyComparer)
        {
            basePromiseCache = new PromiseCache<TKey, TPromiseType>(keyComparer);
        }

        public ThreadSafePromiseCache(IPromiseCache<TKey, TPromiseType> basePromiseCache)
        {
            Guard.Argument.IsNotNull(basePromiseCache, "basePromiseCache");
            this.basePromiseCache = basePromiseCache;
        }

        public int Count
        {
            get { return basePromiseCache.Count; }
        }

        public ICollection<TKey> Keys
        {
            get { return basePromiseCache.Keys; }
        }

        public ICollection<IPromise<TPromiseType>> Values
        {
            get { return basePromiseCache.Values; }
        }

        public bool Contains(TKey key)
        {
            lock (promisesLock)
            {
                return basePromiseCache.Contains(key);
            }
        }

        public IPromise<TPromiseType> Get(TKey key, Func<IPromise<TPromiseType>> factory, bool removeOnComplete = true)
        {
            lock (promisesLock)
            {
                // This check must come before the base Get, because afterwards the key is present
                // either way; containsKey is what tells whether this call inserted the promise.
                // Contains takes promisesLock again, which Monitor locks allow on the same thread.
                var containsKey = Contains(key);
                var promise = basePromiseCache.Get(key, factory, false);

                // Only the call that created the entry attaches the removal hook, so repeated Gets
                // of a pending key do not stack extra callbacks.
                if (!containsKey && removeOnComplete)
                {
                    promise.Always(delegate(TPromiseType _, Exception exc)
                    {
                        Remove(key);
                    });
                }

                return promise;
            }
        }

        public void Add(TKey key, IPromise<TPromiseType> promise, bool removeOnComplete = true)
        {
            lock (promisesLock)
            {
                // Passing false stops the wrapped cache from attaching its own removal, which
                // would not go through this lock. The hook below removes the key through Remove
                // instead.
                basePromiseCache.Add(key, promise, false);

                if (removeOnComplete)
                {
                    promise.Always(delegate(TPromiseType _, Exception exc)
                    {
                        Remove(key);
                    });
                }
            }
        }

        public void Remove(TKey key)
        {
            lock (promisesLock)
            {
                basePromiseCache.Remove(key);
            }
        }

        public void Clear()
        {
            lock (promisesLock)
            {
                basePromiseCache.Clear();
            }
        }

        public IEnumerator<KeyValuePair<TKey, IPromise<TPromiseType>>> GetEnumerator()
        {
            return basePromiseCache.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return basePromiseCache.GetEnumerator();
        }
    }
}
