using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.Threading.Deferrable
{
    /// <summary>
    /// Retriable promise builder.
    /// </summary>
    public class RetriablePromiseBuilder : IRetriablePromiseBuilder<IPromise>
    {
        private readonly Action<int> deferredBody;
        private readonly Func<int, IPromise> deferredPromiseBody;


        #region Initialization

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Action deferredBody)
        {
            Guard.Argument.IsNotNull(deferredBody, nameof(deferredBody));
            // Adapts a body without an index to the indexed form, so both retry paths can pass the
            // attempt number.
            this.deferredBody = i => deferredBody();
        }

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Action<int> deferredBody)
        {
            Guard.Argument.IsNotNull(deferredBody, nameof(deferredBody));
            this.deferredBody = deferredBody;
        }

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredPromiseBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Func<IPromise> deferredPromiseBody)
        {
            Guard.Argument.IsNotNull(deferredPromiseBody, nameof(deferredPromiseBody));
            this.deferredPromiseBody = i => deferredPromiseBody();
        }

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredPromiseBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Func<int, IPromise> deferredPromiseBody)
        {
            Guard.Argument.IsNotNull(deferredPromiseBody, nameof(deferredPromiseBody));
            this.deferredPromiseBody = deferredPromiseBody;
        }

        #endregion

        #region Retries

        /// <summary>
        /// Retries retriable synchronous operation either until successful result is obtained or one of the conditions is triggered.
        /// </summary>
        private static void RetryIterative(Deferred deferred, Action<int> deferredBody, IList<Func<int, Exception, bool>> conditions, Action<int> throttle)
        {
            // Zero-based attempt index passed to the body, every condition and the throttle; it
            // rises by one per failed attempt.
            int iteration = 0;

            while (true)
            {
                try
                {
                    // Runs on the calling thread, so Build blocks until the body succeeds or
                    // retrying stops.
                    deferredBody(iteration);
                    deferred.Succeed();
                    break;
                }
                catch (Exception exc)
                {
                    // With no conditions, a failing body is retried forever.
                    if (conditions != null)
                    {
                        try
                        {
                            // Every condition is evaluated because Select runs before Any;
                            // retrying stops if any one returns false, so conditions combine as
                            // AND.
                            if (conditions.Select(c => c(iteration, exc)).Any(r => !r))
                            {
                                deferred.Fail(exc);
                                break;
                            }
                        }
                        catch (Exception conditionExc)
                        {
                            // An exception thrown by a condition fails the promise with that
                            // exception, not the body's.
                            deferred.Fail(conditionExc);
                            break;
                        }
                    }
                }

                // The throttle runs only after a failed attempt, since success breaks out first;
                // it typically waits before the next attempt.
                if (throttle != null)
                {
                    try
                    {
                        throttle(iteration);
                    }
                    catch (Exception throttleExc)
                    {
                        deferred.Fail(throttleExc);
                        break;
                    }
                }
                                
                ++iteration;
            }
        }


        /// <summary>
        /// Retries deferred operation either until successful result is obtained or one of the conditions is triggered.
        /// </summary>
        private static void Retry(Deferred deferred, Func<int, IPromise> deferredPromiseBody, IList<Func<int, Exception, bool>> conditions, Func<int, IPromise> throttle, int iteration = 0)
        {
            // StartWaitFor turns an exception thrown while creating the inner promise into a
            // failure, so it goes through the same condition checks.
            Deferred
                .StartWaitFor(() => deferredPromiseBody(iteration))
                .Always(exc =>
                {
                    if (exc == null)
                    {
                        deferred.Succeed();
                    }
                    else
                    {
                        if (conditions != null)
                        {
                            try
                            {
                                if (conditions.Select(c => c(iteration, exc)).Any(r => !r))
                                {
                                    deferred.Fail(exc);
                                    return;
                                }
                            }
                            catch (Exception conditionExc)
                            {
                                deferred.Fail(conditionExc);
                                return;
                            }
                        }

                        if (throttle != null)
                        {
                            throttle(iteration)
                                .Always(throttleExc =>
                                {
                                    if (throttleExc != null)
                                    {
                                        deferred.Fail(throttleExc);
                                    }
                                    else
                                    {                                        
                                        // Each retry starts from a completion callback rather than
                                        // a loop, so the call stack does not grow with the number
                                        // of attempts unless promises complete synchronously.
                                        Retry(deferred, deferredPromiseBody, conditions, throttle, ++iteration);
                                    }
                                });
                        }
                        else
                        {
                            Retry(deferred, deferredPromiseBody, conditions, throttle, ++iteration);
                        }
                    }
                });
        }

        #endregion

        #region IRetriablePromiseBuilder

        /// <summary>
        /// Gets actions to be performed after promise completes.
        /// </summary>
        public IList<Action> Initializers { get; set; }

        /// <summary>
        /// Gets factories of conditions that decide whether a failed attempt is retried.
        /// </summary>
        public IList<Func<Func<int, Exception, bool>>> ConditionFactories { get; set; }

        /// <summary>
        /// Gets function that will be run before each retry.
        /// </summary>
        public Func<Action<int>> ThrottleFactory { get; set; }

        /// <summary>
        /// Gets function that will be run before each retry.
        /// </summary>
        public Func<Func<int, IPromise>> ThrottlePromiseFactory { get; set; }

        #endregion

        #region Building

        /// <summary>
        /// Builds the retriable promise.
        /// </summary>
        public IPromise Build()
        {
            var deferred = new Deferred();

            // Exactly one kind of throttle is allowed; both set is a configuration error.
            int throttles = (ThrottleFactory != null ? 1 : 0) + (ThrottlePromiseFactory != null ? 1 : 0);
            Guard.State.IsTrue(throttles <= 1, nameof(ThrottleFactory), "Retry operation cannot have a deferred and non-deferred throttle.");

            // Each condition factory is called once per Build, so stateful conditions such as
            // attempt counters start fresh for every built promise.
            var conditions = ConditionFactories?.Select(cf => cf()).ToList();

            // Synchronous path: a plain body with no asynchronous throttle retries inline and
            // returns an already-completed promise.
            if (deferredBody != null && ThrottlePromiseFactory == null)
            {
                RetryIterative(deferred, deferredBody, conditions, ThrottleFactory?.Invoke());
                return deferred.Promise;
            }
            else
            {
                // A plain body combined with an asynchronous throttle is wrapped in
                // Deferred.Start, so both run through the asynchronous retry loop.
                var body = deferredPromiseBody ?? (i => Deferred.Start(() => deferredBody(i)));
                Guard.State.IsNotNull(body, "Retry operation cannot have a deferred and non-deferred body.");

                Func<int, IPromise> throttle = ThrottlePromiseFactory?.Invoke();
                // Adapts a synchronous throttle so the asynchronous loop can wait on it.
                if (ThrottleFactory != null)
                {
                    var throttleInstance = ThrottleFactory();
                    throttle = i => Deferred.Start(() => throttleInstance(i));
                }

                Retry(deferred, body, conditions, throttle);
                return deferred.Promise;
            }
        }

        #endregion
    }



    /// <summary>
    /// Retriable promise builder.
    /// </summary>
    public class RetriablePromiseBuilder<T> : IRetriablePromiseBuilder<IPromise<T>>
    {
        private readonly Func<int, T> deferredBody;
        private readonly Func<int, IPromise<T>> deferredPromiseBody;


        #region Initialization

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Func<T> deferredBody)
        {
            Guard.Argument.IsNotNull(deferredBody, nameof(deferredBody));
            this.deferredBody = i => deferredBody();
        }

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Func<int, T> deferredBody)
        {
            Guard.Argument.IsNotNull(deferredBody, nameof(deferredBody));
            this.deferredBody = deferredBody;
        }

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredPromiseBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Func<IPromise<T>> deferredPromiseBody)
        {
            Guard.Argument.IsNotNull(deferredPromiseBody, nameof(deferredPromiseBody));
            this.deferredPromiseBody = i => deferredPromiseBody();
        }

        /// <summary>
        /// Initializes the retriable promise with deferred body to run.
        /// </summary>
        /// <param name="deferredPromiseBody">Code block to defer.</param>
        public RetriablePromiseBuilder(Func<int, IPromise<T>> deferredPromiseBody)
        {
            Guard.Argument.IsNotNull(deferredPromiseBody, nameof(deferredPromiseBody));
            this.deferredPromiseBody = deferredPromiseBody;
        }

        #endregion

        #region Retries

        /// <summary>
        /// Retries retriable synchronous operation either until successful result is obtained or one of the conditions is triggered.
        /// </summary>
        private static void RetryIterative(Deferred<T> deferred, Func<int, T> deferredBody, IList<Func<int, Exception, bool>> conditions, Action<int> throttle)
        {
            int iteration = 0;

            while (true)
            {
                try
                {
                    // If the body returns but Succeed throws, the catch below treats it as a body
                    // failure.
                    deferred.Succeed(deferredBody(iteration));
                    break;
                }
                catch (Exception exc)
                {
                    if (conditions != null)
                    {
                        try
                        {
                            if (conditions.Select(c => c(iteration, exc)).Any(r => !r))
                            {
                                deferred.Fail(exc);
                                break;
                            }
                        }
                        catch (Exception conditionExc)
                        {
                            deferred.Fail(conditionExc);
                            break;
                        }
                    }
                }

                if (throttle != null)
                {
                    try
                    {
                        throttle(iteration);
                    }
                    catch (Exception throttleExc)
                    {
                        deferred.Fail(throttleExc);
                        break;
                    }
                }
                                
                ++iteration;
            }
        }


        /// <summary>
        /// Retries deferred operation either until successful result is obtained or one of the conditions is triggered.
        /// </summary>
        private static void Retry(Deferred<T> deferred, Func<int, IPromise<T>> deferredPromiseBody, IList<Func<int, Exception, bool>> conditions, Func<int, IPromise> throttle, int iteration = 0)
        {
            Deferred
                .StartWaitFor(() => deferredPromiseBody(iteration))
                .Always((result, exc) =>
                {
                    if (exc == null)
                    {
                        deferred.Succeed(result);
                    }
                    else
                    {
                        if (conditions != null)
                        {
                            try
                            {
                                if (conditions.Select(c => c(iteration, exc)).Any(r => !r))
                                {
                                    deferred.Fail(exc);
                                    return;
                                }
                            }
                            catch (Exception conditionExc)
                            {
                                deferred.Fail(conditionExc);
                                return;
                            }
                        }

                        if (throttle != null)
                        {
                            throttle(iteration)
                                .Always(throttleExc =>
                                {
                                    if (throttleExc != null)
                                    {
                                        deferred.Fail(throttleExc);
                                    }
                                    else
                                    {                                        
                                        Retry(deferred, deferredPromiseBody, conditions, throttle, ++iteration);
                                    }
                                });
                        }
                        else
                        {
                            Retry(deferred, deferredPromiseBody, conditions, throttle, ++iteration);
                        }
                    }
                });
        }

        #endregion

        #region IRetriablePromiseBuilder

        /// <summary>
        /// Gets actions to be performed after promise completes.
        /// </summary>
        public IList<Action> Initializers { get; set; }

        /// <summary>
        /// Gets factories of conditions that decide whether a failed attempt is retried.
        /// </summary>
        public IList<Func<Func<int, Exception, bool>>> ConditionFactories { get; set; }

        /// <summary>
        /// Gets function that will be run before each retry.
        /// </summary>
        public Func<Action<int>> ThrottleFactory { get; set; }

        /// <summary>
        /// Gets function that will be run before each retry.
        /// </summary>
        public Func<Func<int, IPromise>> ThrottlePromiseFactory { get; set; }

        #endregion

        #region Building

        /// <summary>
        /// Builds the retriable promise.
        /// </summary>
        public IPromise<T> Build()
        {
            var deferred = new Deferred<T>();

            int throttles = (ThrottleFactory != null ? 1 : 0) + (ThrottlePromiseFactory != null ? 1 : 0);
            Guard.State.IsTrue(throttles <= 1, nameof(ThrottleFactory), "Retry operation cannot have a deferred and non-deferred throttle.");
            
            var conditions = ConditionFactories?.Select(cf => cf()).ToList();

            // Same path rules as the non-generic builder; only the result type differs.
            if (deferredBody != null && ThrottlePromiseFactory == null)
            {
                RetryIterative(deferred, deferredBody, conditions, ThrottleFactory?.Invoke());
                return deferred.Promise;
            }
            else
            {
                var body = deferredPromiseBody ?? (i => Deferred.Start(() => deferredBody(i)));
                Guard.State.IsNotNull(body, "Retry operation cannot have a deferred and non-deferred body.");

                Func<int, IPromise> throttle = ThrottlePromiseFactory?.Invoke();
                if (ThrottleFactory != null)
                {
                    var throttleInstance = ThrottleFactory();
                    throttle = i => Deferred.Start(() => throttleInstance(i));
                }

                Retry(deferred, body, conditions, throttle);
                return deferred.Promise;
            }
        }

        #endregion
    }
}
