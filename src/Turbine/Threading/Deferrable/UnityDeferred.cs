/*
 * Creates promises that Unity coroutines resolve. Yield succeeds after one frame step, and Wait
 * succeeds once a Stopwatch shows the delay has passed, or fails when the cancellation token
 * fires. Each public method creates a Deferred, queues the coroutine start through
 * MonoBehaviourHost.InvokeOnMainThread and returns the promise at once, so the promise is resolved
 * later on Unity's main thread.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;

namespace Turbine.Threading.Deferrable
{
    /// <summary>
    /// Provides promises that are resolved by Unity coroutines.
    /// </summary>
    public static class UnityDeferred
    {

        /* ========================================================================
         * Yield
         * ------------------------------------------------------------------------ */
        #region Yield

        public static IPromise Yield()
        {
            var deferred = new Deferred();
            MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
            {
                MonoBehaviourHost.Instance.StartCoroutine(YieldCoroutine(deferred));
            }, false);
            return deferred.Promise;
        }

        static IEnumerator YieldCoroutine(Deferred deferred)
        {
            // Suspends for exactly one frame before succeeding.
            yield return null;
            deferred.Succeed();
        }

        #endregion

        /* ========================================================================
         * Wait
         * ------------------------------------------------------------------------ */
        #region Wait

        public static IPromise Wait(TimeSpan delay)
        {
            // A default token can never be cancelled, so this promise only succeeds.
            return Wait(delay, default(CancellationToken));
        }

        public static IPromise Wait(TimeSpan delay, CancellationToken cancellationToken)
        {
            var deferred = new Deferred();
            MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
            {
                MonoBehaviourHost.Instance.StartCoroutine(WaitCoroutine(deferred, delay, cancellationToken));
            }, false);
            return deferred.Promise;
        }

        static IEnumerator WaitCoroutine(Deferred deferred, TimeSpan delay, CancellationToken cancellationToken)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // A zero or negative delay skips the loop, and the promise succeeds on the coroutine's
            // first step.
            while(stopWatch.Elapsed < delay)
            {
                // Only the check is wrapped, because C# forbids yield return inside a try block
                // that has a catch clause. A cancelled token throws OperationCanceledException,
                // which fails the promise and ends the coroutine.
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception e)
                {
                    deferred.Fail(e);
                    yield break;
                }
                yield return null;
            }
            deferred.Succeed();
        }

        #endregion
    }
}
