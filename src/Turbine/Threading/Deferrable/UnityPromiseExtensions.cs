using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;

namespace Turbine.Threading.Deferrable
{
    /// <summary>
    /// Various extensions to <see cref="IPromise"/> and <see cref="IPromise&lt;T&gt;"/> related to using Unity
    /// coroutines.
    /// </summary>
    public static class UnityPromiseExtensions
    {
        /* ========================================================================
         * Yield
         * ------------------------------------------------------------------------ */
        #region Yield

        /// <summary>
        /// Creates a new promise that will succeed at the end of the current frame.
        /// </summary>
        /// <returns>A promise that will resolve at the end of the current frame.</returns>
        public static IPromise Yield(this IPromise promise)
        {
            // The frame wait starts only after the source promise succeeds, so the yield is one
            // frame after that point, not after the call.
            return promise.ThenWaitFor(() =>
            {
                var deferred = new Deferred();
                MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
                {
                    MonoBehaviourHost.Instance.StartCoroutine(YieldCoroutine(deferred));
                }, false);
                return deferred.Promise;
            });
        }

        /// <summary>
        /// Creates a new promise that will succeed at the end of the current frame.
        /// </summary>
        /// <returns>A promise that will resolve at the end of the current frame.</returns>
        public static IPromise<T> Yield<T>(this IPromise<T> promise)
        {
            return promise.ThenWaitFor<T, T>((value) =>
            {
                var deferred = new Deferred<T>();
                MonoBehaviourHost.Instance.InvokeOnMainThread(() =>
                {
                    MonoBehaviourHost.Instance.StartCoroutine(YieldCoroutine<T>(deferred, value));
                }, false);
                return deferred.Promise;
            });
        }

        static IEnumerator YieldCoroutine(Deferred deferred)
        {
            yield return null;
            deferred.Succeed();
        }

        static IEnumerator YieldCoroutine<T>(Deferred<T> deferred, T value)
        {
            yield return null;
            deferred.Succeed(value);
        }

        #endregion

        /* ========================================================================
         * Delay
         * ------------------------------------------------------------------------ */
        #region Delay

        /// <summary>
        /// Creates a new promise that will succeed after a specified delay.
        /// </summary>
        /// <param name="seconds">The delay, in seconds.</param>
        /// <returns>A promise ready to be listened to after a specified delay.</returns>
        public static IPromise Delay(this IPromise promise, float seconds)
        {
            return promise.Delay(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Creates a new promise that will succeed after a specified delay.
        /// </summary>
        /// <param name="seconds">The delay, in seconds.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>A promise ready to be listened to after a specified delay.</returns>
        public static IPromise Delay(this IPromise promise, float seconds, CancellationToken cancellationToken)
        {
            return promise.Delay(TimeSpan.FromSeconds(seconds), cancellationToken);
        }

        public static IPromise Delay(this IPromise promise, TimeSpan delay)
        {
            return promise.Delay(delay, default(CancellationToken));
        }

        public static IPromise Delay(this IPromise promise, TimeSpan delay, CancellationToken cancellationToken)
        {
            return promise.ThenWaitFor(() =>
            {
                return UnityDeferred.Wait(delay, cancellationToken);
            });
        }

        /// <summary>
        /// Creates a new promise that will succeed after a specified delay.
        /// </summary>
        /// <typeparam name="T">The type of result being forwarded.</typeparam>
        /// <param name="seconds">The delay, in seconds.</param>
        /// <returns>A promise ready to be listened to after a specified delay.</returns>
        public static IPromise<T> Delay<T>(this IPromise<T> promise, float seconds)
        {
            return promise.Delay<T>(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Creates a new promise that will succeed after a specified delay.
        /// </summary>
        /// <typeparam name="T">The type of result being forwarded.</typeparam>
        /// <param name="seconds">The delay, in seconds.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>A promise ready to be listened to after a specified delay.</returns>
        public static IPromise<T> Delay<T>(this IPromise<T> promise, float seconds, CancellationToken cancellationToken)
        {
            return promise.Delay<T>(TimeSpan.FromSeconds(seconds), cancellationToken);
        }

        public static IPromise<T> Delay<T>(this IPromise<T> promise, TimeSpan delay)
        {
            return promise.Delay(delay, default(CancellationToken));
        }

        public static IPromise<T> Delay<T>(this IPromise<T> promise, TimeSpan delay, CancellationToken cancellationToken)
        {
            // The value is captured before waiting because the wait promise carries no result; the
            // following Then returns it to restore the original type.
            T storedValue = default(T);
            return promise
                .ThenWaitFor((T value) =>
                {
                    storedValue = value;
                    return UnityDeferred.Wait(delay, cancellationToken);
                })
                .Then(() =>
                {
                    return storedValue;
                })
                ;
        }

        #endregion

        /* ========================================================================
         * Unity coroutine conversion
         * ------------------------------------------------------------------------ */
        #region Unity coroutine conversion

        /// <summary>
        /// Returns an enumerable that can be used with Unity coroutines.
        /// </summary>
        public static CustomYieldInstruction ToCoroutine(this IPromise promise)
        {
            return new PromiseYieldInstruction(promise);
        }

        /// <summary>
        /// Returns an enumerable that can be used with Unity coroutines.
        /// </summary>
        public static CustomYieldInstruction ToCoroutine<T>(this IPromise<T> promise)
        {
            return new PromiseYieldInstruction(promise);
        }

        /// <summary>
        /// Provides an IPromise wrapper for IPromise objects that support Unity's yield instruction.
        /// </summary>
        class PromiseYieldInstruction
            : CustomYieldInstruction
        {
            IPromiseBase Promise { get; }
            public override bool keepWaiting
            {
                // Unity polls this each frame; the yield ends on success or failure alike, so
                // callers must check the promise's outcome afterwards.
                get { return !this.Promise.IsCompleted; }
            }

            public PromiseYieldInstruction(IPromiseBase promise)
            {
                this.Promise = promise;
            }
        }

        #endregion
    }
}
