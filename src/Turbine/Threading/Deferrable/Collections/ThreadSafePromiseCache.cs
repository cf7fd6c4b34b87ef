/*
 * Counterpart of the generic ThreadSafePromiseCache for plain IPromise values, serializing access
 * to the wrapped IPromiseCache behind one lock. Get and Add insert into the wrapped cache with
 * removeOnComplete false and attach their own completion callback. Here that callback takes only
 * an exception argument, and it removes the key through the locked Remove. The inner cache is
 * either passed in or created as a PromiseCache with an optional key comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.Threading.Deferrable.Collections
{
    public class ThreadSafePromiseCache<TKey> : IPromiseCache<TKey>
    {
        private IPromiseCache<TKey> basePromiseCache;
        private object promisesLock = new object();

        public ThreadSafePromiseCache()
        {
            basePromiseCache = new PromiseCache<TKey>();
        }

        public ThreadSafePromiseCache(IEqualityComparer<TKey> keyComparer)
        {
            basePromiseCache = new PromiseCache<TKey>(keyComparer);
        }

        public ThreadSafePromiseCache(IPromiseCache<TKey> basePromiseCache)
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

        public ICollection<IPromise> Values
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

        public IPromise Get(TKey key, Func<IPromise> factory, bool removeOnComplete = true)
        {
            lock (promisesLock)
            {
                // This check must run before the base Get: after it the key is present either way,
                // so this flag is the only way to know whether this call added the promise.
                var containsKey = Contains(key);
                var promise = basePromiseCache.Get(key, factory, false);

                // A promise that was already cached gets no second hook. A new one is removed once
                // it succeeds or fails, so the next Get for that key runs the factory again.
                if (!containsKey && removeOnComplete)
                {
                    promise.Always(delegate(Exception exc)
                    {
                        Remove(key);
                    });
                }

                return promise;
            }
        }

        public void Add(TKey key, IPromise promise, bool removeOnComplete = true)
        {
            lock (promisesLock)
            {
                // Passing false leaves removal to the callback below, which goes through this
                // wrapper's lock.
                basePromiseCache.Add(key, promise, false);

                if (removeOnComplete)
                {
                    promise.Always(delegate(Exception exc)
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

        public IEnumerator<KeyValuePair<TKey, IPromise>> GetEnumerator()
        {
            return basePromiseCache.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return basePromiseCache.GetEnumerator();
        }
    }
}
