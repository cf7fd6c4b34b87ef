/*
 * Shares one in-flight promise among callers. The first read of Promise calls the factory,
 * remembers the result and attaches a completion callback that clears it, so reads while it runs
 * get the same promise, and the first read after completion starts a new one. Except for
 * HasPromise, all access to the stored promise goes through one lock; the generic class repeats
 * this for value promises.
 */
namespace Turbine.Threading.Deferrable {
    using System;

    public class PromiseSingleton {
        private readonly object activePromiseLock = new object();

        private IPromise ActivePromise { get; set; }

        public Func<IPromise> PromiseFactory { get; }

        /// <summary>
        /// Read without the lock, so the answer can change right after it is returned.
        /// </summary>
        public bool HasPromise { get { return ActivePromise != null; } }

        public IPromise Promise {
            get {
                lock (activePromiseLock) {
                    if (ActivePromise == null) {
                        var promise = PromiseFactory();
                        ActivePromise = promise;

                        // The first caller gets the promise returned by Always, while later
                        // callers get the stored promise itself. Because lock is reentrant, if
                        // Always runs the callback at once for an already completed promise, the
                        // slot is cleared before this returns.
                        return promise.Always(OnPromiseComplete);
                    }
                    else {
                        return ActivePromise;
                    }
                }
            }
        }

        public PromiseSingleton(Func<IPromise> promiseFactory) {
            Guard.Argument.IsNotNull(promiseFactory, "promiseFactory");

            PromiseFactory = promiseFactory;
        }

        private void OnPromiseComplete(Exception exc) {
            lock (activePromiseLock) {
                ActivePromise = null;
            }
        }
    }

    /// <summary>
    /// Same sharing logic for promises with a value; the completion callback ignores both value and
    /// exception.
    /// </summary>
    public class PromiseSingleton<TValue> {
        private readonly object activePromiseLock = new object();

        private IPromise<TValue> ActivePromise { get; set; }

        public Func<IPromise<TValue>> PromiseFactory { get; }

        public bool HasPromise { get { return ActivePromise != null; } }

        public IPromise<TValue> Promise {
            get {
                lock (activePromiseLock) {
                    if (ActivePromise == null) {
                        var promise = PromiseFactory();
                        ActivePromise = promise;

                        return promise.Always(OnPromiseComplete);
                    }
                    else {
                        return ActivePromise;
                    }
                }
            }
        }

        public PromiseSingleton(Func<IPromise<TValue>> promiseFactory) {
            Guard.Argument.IsNotNull(promiseFactory, "promiseFactory");

            PromiseFactory = promiseFactory;
        }

        private void OnPromiseComplete(TValue result, Exception exc) {
            lock (activePromiseLock) {
                ActivePromise = null;
            }
        }
    }
}
