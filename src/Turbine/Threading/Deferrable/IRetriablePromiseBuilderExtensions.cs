/*
 * Extension methods that turn many condition and throttle delegate shapes into the two core forms
 * a retry builder stores. The first is a list of factories producing (count, exception) → bool
 * checks, and the second is one factory producing a per-count throttle, either synchronous or
 * promise-returning. Every WithCondition and WithConditionFactory overload adapts its argument and
 * funnels into the Func<Func<int, Exception, bool>> overload, which appends to ConditionFactories;
 * Action-based forms always answer true and can only stop retrying by throwing. WithRetries and
 * WithTimeout are built this way and throw their own exceptions. Throttle overloads funnel into
 * two setters that refuse to mix kinds.
 */
namespace Turbine.Threading.Deferrable {
    using System;
    using System.Collections.Generic;

    public static class IRetriablePromiseBuilderExtensions {
        /// <summary>
        /// Adapts a parameterless action into a check that always answers true, so the action can
        /// only veto a retry by throwing, and that exception leaves the check. The factory hands
        /// out a new wrapper around the same action on every call, so the action instance is
        /// shared.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Action condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => (i, exc) => {
                condition();
                return true;
            });
        }

        /// <summary>
        /// Same as the parameterless form, but the action receives the count passed to the check.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Action<int> condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => (i, exc) => {
                condition(i);
                return true;
            });
        }
        
        /// <summary>
        /// Same as the parameterless form, but the action receives the exception passed to the
        /// check.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Action<Exception> condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => (i, exc) => {
                condition(exc);
                return true;
            });
        }
        
        /// <summary>
        /// Same as the parameterless form, but the action receives both the count and the
        /// exception.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Action<int, Exception> condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => (i, exc) => {
                condition(i, exc);
                return true;
            });
        }

        /// <summary>
        /// A plain predicate decides directly; the count and exception passed to the check are
        /// ignored.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Func<bool> condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => (i, exc) => condition());
        }
        
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Func<int, bool> condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => (i, exc) => condition(i));
        }
        
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Func<Exception, bool> condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => (i, exc) => condition(exc));
        }
        
        /// <summary>
        /// Already the core shape, so every factory call returns this same delegate.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithCondition<T>(this IRetriablePromiseBuilder<T> builder, Func<int, Exception, bool> condition) {
            Guard.Argument.IsNotNull(condition, "condition");

            return builder.WithConditionFactory(() => condition);
        }
        
        /// <summary>
        /// Unlike WithCondition, the inner factory runs each time the outer factory does, so state
        /// held by a produced action is not shared across invocations of the outer factory.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Action> conditionFactory) {
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            return builder.WithConditionFactory(() => {
                var condition = conditionFactory();
                return (i, exc) => {
                    condition();
                    return true;
                };
            });
        }

        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Action<int>> conditionFactory) {
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            return builder.WithConditionFactory(() => {
                var condition = conditionFactory();
                return (i, exc) => {
                    condition(i);
                    return true;
                };
            });
        }
        
        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Action<Exception>> conditionFactory) {
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            return builder.WithConditionFactory(() => {
                var condition = conditionFactory();
                return (i, exc) => {
                    condition(exc);
                    return true;
                };
            });
        }
        
        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Action<int, Exception>> conditionFactory) {
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            return builder.WithConditionFactory(() => {
                var condition = conditionFactory();
                return (i, exc) => {
                    condition(i, exc);
                    return true;
                };
            });
        }

        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Func<bool>> conditionFactory) {
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            return builder.WithConditionFactory(() => {
                var condition = conditionFactory();
                return (i, exc) => condition();
            });
        }
        
        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Func<int, bool>> conditionFactory) {
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            return builder.WithConditionFactory(() => {
                var condition = conditionFactory();
                return (i, exc) => condition(i);
            });
        }
        
        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Func<Exception, bool>> conditionFactory) {
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            return builder.WithConditionFactory(() => {
                var condition = conditionFactory();
                return (i, exc) => condition(exc);
            });
        }
        
        /// <summary>
        /// Core overload reached by every condition overload. The builder is null-checked only
        /// here; the other overloads call this as an extension method, which works on a null
        /// reference, so a null builder is reported from this point.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithConditionFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Func<int, Exception, bool>> conditionFactory) {
            Guard.Argument.IsNotNull(builder, "builder");
            Guard.Argument.IsNotNull(conditionFactory, "conditionFactory");

            // Creates the list on first use. Factories accumulate in call order, so calling
            // WithCondition twice keeps both, duplicates included.
            builder.ConditionFactories = builder.ConditionFactories ?? new List<Func<Func<int, Exception, bool>>>();
            builder.ConditionFactories.Add(conditionFactory);

            return builder;
        }

        /// <summary>
        /// Throttles hold a single value: the setters assign rather than append, so a later
        /// throttle call replaces an earlier one of the same kind.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithThrottle<T>(this IRetriablePromiseBuilder<T> builder, Action throttle) {
            Guard.Argument.IsNotNull(throttle, "throttle");

            return builder.WithThrottleFactory(() => i => throttle());
        }

        public static IRetriablePromiseBuilder<T> WithThrottle<T>(this IRetriablePromiseBuilder<T> builder, Action<int> throttle) {
            Guard.Argument.IsNotNull(throttle, "throttle");

            return builder.WithThrottleFactory(() => i => throttle(i));
        }

        /// <summary>
        /// Promise-returning variant, routed to ThrottlePromiseFactory, so it cannot be combined
        /// with the synchronous WithThrottle forms.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithThrottlePromise<T>(this IRetriablePromiseBuilder<T> builder, Func<IPromise> throttle) {
            Guard.Argument.IsNotNull(throttle, "throttle");

            return builder.WithThrottlePromiseFactory(() => i => throttle());
        }

        public static IRetriablePromiseBuilder<T> WithThrottlePromise<T>(this IRetriablePromiseBuilder<T> builder, Func<int, IPromise> throttle) {
            Guard.Argument.IsNotNull(throttle, "throttle");

            return builder.WithThrottlePromiseFactory(() => i => throttle(i));
        }

        /// <summary>
        /// The inner factory is called once per outer factory call, and its action is reused for
        /// every count the produced throttle receives.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithThrottleFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Action> throttleFactory) {
            Guard.Argument.IsNotNull(throttleFactory, "throttleFactory");

            return builder.WithThrottleFactory(() => {
                var throttle = throttleFactory();
                return i => throttle();
            });
        }

        public static IRetriablePromiseBuilder<T> WithThrottleFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Action<int>> throttleFactory) {
            Guard.Argument.IsNotNull(builder, "builder");
            Guard.Argument.IsNotNull(throttleFactory, "throttleFactory");
            // Calling WithThrottle then WithThrottlePromise, or the reverse, fails at the second
            // call.
            Guard.Argument.IsTrue(builder.ThrottlePromiseFactory == null, "builder", "Retry operation cannot have a deferred and non-deferred throttle.");

            // Plain assignment replaces any earlier synchronous throttle factory.
            builder.ThrottleFactory = throttleFactory;

            return builder;
        }

        public static IRetriablePromiseBuilder<T> WithThrottlePromiseFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Func<IPromise>> throttlePromiseFactory) {
            Guard.Argument.IsNotNull(throttlePromiseFactory, "throttlePromiseFactory");

            return builder.WithThrottlePromiseFactory(() => {
                var throttle = throttlePromiseFactory();
                return i => throttle();
            });
        }

        public static IRetriablePromiseBuilder<T> WithThrottlePromiseFactory<T>(this IRetriablePromiseBuilder<T> builder, Func<Func<int, IPromise>> throttlePromiseFactory) {
            Guard.Argument.IsNotNull(builder, "builder");
            Guard.Argument.IsNotNull(throttlePromiseFactory, "throttlePromiseFactory");
            // Mirror of the synchronous setter's guard, checking the other field.
            Guard.Argument.IsTrue(builder.ThrottleFactory == null, "builder", "Retry operation cannot have a deferred and non-deferred throttle.");

            builder.ThrottlePromiseFactory = throttlePromiseFactory;

            return builder;
        }

        /// <summary>
        /// Adds an Action&lt;int, Exception&gt; condition that answers true until the count reaches
        /// maxRetries, then throws RetryAttemptsExceededException with the count and last
        /// exception. Example: maxRetries 3 lets counts 0, 1 and 2 pass and throws at 3; maxRetries
        /// 0 or less throws on the first check.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithRetries<T>(this IRetriablePromiseBuilder<T> builder, int maxRetries) {
            Guard.Argument.IsNotNull(builder, "builder");

            return builder.WithCondition((i, exc) => {
                if (i >= maxRetries) throw new RetryAttemptsExceededException(i, exc);
            });
        }

        /// <summary>
        /// Seconds as a double, e.g. 2.5 gives a TimeSpan of 2.5 seconds.
        /// </summary>
        public static IRetriablePromiseBuilder<T> WithTimeout<T>(this IRetriablePromiseBuilder<T> builder, double seconds) {
            return builder.WithTimeout(TimeSpan.FromSeconds(seconds));
        }

        public static IRetriablePromiseBuilder<T> WithTimeoutMilliseconds<T>(this IRetriablePromiseBuilder<T> builder, double milliseconds) {
            return builder.WithTimeout(TimeSpan.FromMilliseconds(milliseconds));
        }

        public static IRetriablePromiseBuilder<T> WithTimeout<T>(this IRetriablePromiseBuilder<T> builder, TimeSpan timeout) {
            Guard.Argument.IsNotNull(builder, "builder");

            // Timer state is created inside the factory, so the clock starts when the factory is
            // invoked, not when WithTimeout is called, and each invocation gets its own stopwatch
            // and start time.
            return builder.WithConditionFactory(() => {
                // Wall-clock times are used only for the exception's report; the elapsed test
                // itself uses the stopwatch, which does not follow system clock changes.
                var firstAttemptTime = DateTime.Now;
                DateTime? lastFailTime = null;

                var stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();

                // Action-shaped, so the check allows a retry while elapsed time is at most the
                // timeout and throws once it strictly exceeds it. Example: with a 5 s timeout, a
                // check at 5.2 s throws RetryTimeoutException carrying the start time, failure
                // time, timeout and exception.
                return exc => {
                    if (stopwatch.Elapsed > timeout) {
                        // The failure time is fixed at the first timeout and reused by any later
                        // check; the stopped stopwatch keeps an elapsed value above the timeout,
                        // so later checks keep throwing.
                        lastFailTime = lastFailTime ?? DateTime.Now;
                        stopwatch.Stop();

                        throw new RetryTimeoutException(firstAttemptTime, lastFailTime.Value, timeout, exc);
                    }
                };
            });
        }
    }
}
