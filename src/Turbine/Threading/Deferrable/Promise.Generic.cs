/*
 * Promise<T> keeps one completion record that stays null while the promise is pending; a subclass
 * settles the promise by calling Succeed or Fail, which stores that record, calls the matching
 * handlers under the lock and then drops every handler. A handler added after completion is called
 * right away with the stored record, but only if it matches the outcome. Updated handlers added
 * after completion are ignored. FromValue and FromException return lightweight promises that are
 * already complete and store no handlers. A failed promise whose exception is never marked handled
 * reports it from the finalizer.
 */
using System;


namespace Turbine.Threading.Deferrable
{
    /// <summary>
    /// Represents a promise to compute result of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Promise<T> : IPromise<T>
    {
        /// <summary>
        /// Null means pending; once set it is never replaced, because Succeed and Fail both check
        /// IsPending first, and a null Exception in it means success.
        /// </summary>
        private ResultEventArgs<T> resultEventArgs;

        /// <summary>
        /// These delegates hold subscribers only while the promise is pending; ClearEventHandlers
        /// sets them to null on completion.
        /// </summary>
        private EventHandler<ResultEventArgs<T>> succeeded;
        private EventHandler<ResultEventArgs<T>> failed;
        private EventHandler<PromiseUpdateEventArgs> updated;

        /// <summary>
        /// This lock makes checking completion and subscribing one step, so a handler cannot be
        /// queued after Succeed or Fail has already run the list and cleared it.
        /// </summary>
        private object synchronizationObject = new object();

        /// <summary>
        /// Gets default, succeeded promise with default <typeparamref name="T"/> value.
        /// </summary>
        public static readonly IPromise<T> DefaultValue = Promise<T>.FromValue(default(T));


        /// <summary>
        /// Lightweight promise that has already succeeded with predefined value.
        /// </summary>
        private class LightWeightSucceededPromise : IPromise<T>
        {
            /// <summary>
            /// Nothing is stored here but the value, so this instance needs no lock and no handler
            /// fields.
            /// </summary>
            public LightWeightSucceededPromise(T value)
            {
                Result = value;
            }


            public T Result { get; }

            public Exception Exception
            {
                get { return null; }
            }

            /// <summary>
            /// There is no exception, so there is never anything to mark as handled.
            /// </summary>
            public bool HasExceptionBeenHandled
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }

            public bool IsFailed
            {
                get { return false; }
            }

            public bool IsSucceeded
            {
                get { return true; }
            }

            public bool IsPending
            {
                get { return false; }
            }

            public PromiseState State
            {
                get { return PromiseState.Succeeded; }
            }

            /// <summary>
            /// This promise never fails, so Failed handlers are dropped without being called.
            /// </summary>
            public event EventHandler<ResultEventArgs<T>> Failed
            {
                add
                {
                    // NOTE : intentionally do nothing
                }
                remove
                {
                    // NOTE : intentionally do nothing
                }
            }

            public event EventHandler<ResultEventArgs<T>> Succeeded
            {
                add
                {
                    // Each added handler is invoked at once, on the subscribing thread, with new
                    // args holding Result; adding the same handler twice calls it twice.
                    value(this, new ResultEventArgs<T>(Result));
                }
                remove
                {
                    // NOTE : intentionally do nothing
                }
            }

            public event EventHandler<PromiseUpdateEventArgs> Updated
            {
                add
                {
                    // NOTE : intentionally do nothing
                }
                remove
                {
                    // NOTE : intentionally do nothing
                }
            }

            public void SetExceptionHandled()
            {
                // IsFailed is always false here, so this state check is never satisfied.
                Guard.State.IsTrue(IsFailed, "Promise has to have failed in order to mark exception as handled.");
                // NOTE : intentionally do nothing                
            }
        }

        /// <summary>
        /// Lightweight promise that has already failed with predefined <see cref="Exception"/>.
        /// </summary>
        private class LightWeightFailedPromise : IPromise<T>
        {
            /// <summary>
            /// One args instance is kept so that Handle calls made through SetExceptionHandled or
            /// by a Failed handler persist, and HasExceptionBeenHandled reads them.
            /// </summary>
            private ResultEventArgs<T> resultEventArgs;


            public LightWeightFailedPromise(Exception exception)
            {
                // A null exception would produce args whose HasFailed is false, which reads as
                // success, so it is rejected here.
                Guard.Argument.IsNotNull(exception, nameof(exception));
                resultEventArgs = new ResultEventArgs<T>(exception);
            }


            public T Result
            {
                get { return default(T); }
            }

            public Exception Exception
            {
                get { return resultEventArgs.Exception; }
            }

            public bool HasExceptionBeenHandled => resultEventArgs.HasFailureBeenHandled;

            public bool IsCompleted
            {
                get { return true; }
            }

            public bool IsFailed
            {
                get { return true; }
            }

            public bool IsSucceeded
            {
                get { return false; }
            }

            public bool IsPending
            {
                get { return false; }
            }

            public PromiseState State
            {
                get { return PromiseState.Failed; }
            }

            public event EventHandler<ResultEventArgs<T>> Failed
            {
                add
                {
                    // The handler receives the same args instance this promise keeps, so calling
                    // Handle on those args marks this promise's exception as handled.
                    value(this, resultEventArgs);
                }
                remove
                {
                    // NOTE : intentionally do nothing
                }
            }

            public event EventHandler<ResultEventArgs<T>> Succeeded
            {
                add
                {
                    // NOTE : intentionally do nothing
                }
                remove
                {
                    // NOTE : intentionally do nothing
                }
            }

            public event EventHandler<PromiseUpdateEventArgs> Updated
            {
                add
                {
                    // NOTE : intentionally do nothing
                }
                remove
                {
                    // NOTE : intentionally do nothing
                }
            }

            public void SetExceptionHandled()
            {
                Guard.State.IsTrue(IsFailed, "Promise has to have failed in order to mark exception as handled.");
                // Handle only sets a flag on the stored args; calling it again keeps it true.
                resultEventArgs.Handle();
            }
        }


        /// <summary>
        /// Returns promise that has already succeeded with predefined value.
        /// </summary>
        public static IPromise<T> FromValue(T value)
        {
            // A new instance is returned on each call, unlike the shared DefaultValue.
            return new LightWeightSucceededPromise(value);
        }

        /// <summary>
        /// Returns promise that has already failed with predefined exception.
        /// </summary>
        public static IPromise<T> FromException(Exception exception)
        {
            return new LightWeightFailedPromise(exception);
        }


        public T Result
        {
            // This returns default(T) while pending and also after failure, because the exception
            // constructor of ResultEventArgs<T> leaves Result unset.
            get { return resultEventArgs != null ? resultEventArgs.Result : default(T); }
        }

        public Exception Exception
        {
            get { return resultEventArgs?.Exception; }
        }

        public bool HasExceptionBeenHandled
        {
            get { return resultEventArgs?.HasFailureBeenHandled == true; }
        }

        public PromiseState State
        {
            // For example, if the args were created by Fail with an exception, Exception is
            // non-null and the state is Failed; if they were created by Succeed(5), Exception is
            // null and the state is Succeeded.
            get { return resultEventArgs == null ? PromiseState.Pending : (resultEventArgs.Exception == null ? PromiseState.Succeeded : PromiseState.Failed); }
        }

        public bool IsCompleted
        {
            get { return resultEventArgs != null; }
        }

        public bool IsSucceeded
        {
            // IsCompleted is checked first, so resultEventArgs is never dereferenced while it is
            // still null.
            get { return IsCompleted && resultEventArgs.Exception == null; }
        }

        public bool IsFailed
        {
            get { return IsCompleted && resultEventArgs.Exception != null; }
        }

        public bool IsPending
        {
            get { return resultEventArgs == null; }
        }

        public event EventHandler<ResultEventArgs<T>> Succeeded
        {
            add
            {
                lock (synchronizationObject)
                {
                    // After completion, the handler runs at once and while the lock is held, but
                    // only when it matches the outcome, so a Succeeded handler on a failed promise
                    // is never called.
                    if (IsCompleted)
                    {
                        if (IsSucceeded)
                            value(this, resultEventArgs);
                    }
                    else
                    {
                        succeeded += value;
                    }
                }
            }

            remove
            {
                lock (synchronizationObject)
                {
                    // After completion the delegate has already been set to null, so removing a
                    // handler does nothing.
                    if (!IsCompleted)
                        succeeded -= value;
                }
            }
        }

        /// <summary>
        /// On succeeded.
        /// </summary>
        protected virtual void OnSucceeded(ResultEventArgs<T> args)
        {
            // This runs from Succeed while the lock is held, so an override also runs under the
            // lock.
            succeeded?.Invoke(this, args);
        }

        public event EventHandler<ResultEventArgs<T>> Failed
        {
            add
            {
                lock (synchronizationObject)
                {
                    if (IsCompleted)
                    {
                        if (IsFailed)
                            value(this, resultEventArgs);
                    }
                    else
                    {
                        failed += value;
                    }
                }
            }

            remove
            {
                lock (synchronizationObject)
                {
                    if (!IsCompleted)
                        failed -= value;
                }
            }
        }

        /// <summary>
        /// On failed.
        /// </summary>
        protected virtual void OnFailed(ResultEventArgs<T> args)
        {
            failed?.Invoke(this, args);
        }

        /// <summary>
        /// Occurs when promise is updated.
        /// </summary>
        public event EventHandler<PromiseUpdateEventArgs> Updated
        {
            add
            {
                lock (synchronizationObject)
                {
                    // Updates stop at completion, so a late Updated subscriber is dropped without
                    // being called.
                    if (!IsCompleted)
                        updated += value;
                }
            }

            remove
            {
                lock (synchronizationObject)
                {
                    if (!IsCompleted)
                        updated -= value;
                }
            }
        }

        /// <summary>
        /// On updated.
        /// </summary>
        protected virtual void OnUpdated(PromiseUpdateEventArgs args)
        {
            updated?.Invoke(this, args);
        }


        /// <summary>
        /// Called when promise has succeeded.
        /// </summary>
        protected void Succeed(T result)
        {
            lock (synchronizationObject)
            {
                // A second Succeed or Fail is rejected here, so the promise settles exactly once.
                Guard.State.IsTrue(IsPending, nameof(IsPending), "Promise has already been resolved.");

                // The record is stored before handlers run, so a handler that subscribes from
                // within one sees IsCompleted and runs at once, because the same thread can
                // re-enter the lock; it is not added to a list that is about to be cleared.
                this.resultEventArgs = new ResultEventArgs<T>(result);
                OnSucceeded(resultEventArgs);

                // Clearing releases every subscriber reference once the result is known, since no
                // handler stored here will ever be raised again.
                ClearEventHandlers();
            }
        }

        /// <summary>
        /// Called when promise has failed.
        /// </summary>
        protected void Fail(Exception exception)
        {
            lock (synchronizationObject)
            {
                Guard.State.IsTrue(IsPending, nameof(IsPending), "Promise has already been resolved.");

                this.resultEventArgs = new ResultEventArgs<T>(exception);
                OnFailed(resultEventArgs);

                // Cleared after the Failed handlers run, so Succeeded subscribers from the pending
                // phase are released without being called.
                ClearEventHandlers();
            }
        }

        /// <summary>
        /// Called to notify when promise has been updated.
        /// </summary>
        protected void Notify(object updatedArgs)
        {
            // Notify takes no lock and does not check the state; after completion the updated
            // delegate is null, so nothing is raised.
            OnUpdated(new PromiseUpdateEventArgs(updatedArgs));
        }


        /// <summary>
        /// Marks any exception associated with the promise as handled. If this is not called and a failed promise is collected by GC,
        /// Unhandled failure will be raised.
        /// </summary>
        public void SetExceptionHandled()
        {
            // Only a failed promise passes this check, which also guarantees resultEventArgs is
            // non-null on the next line.
            Guard.State.IsTrue(IsFailed, "Promise has to have failed in order to mark exception as handled.");
            resultEventArgs.Handle();
        }


        /// <summary>
        /// Raises unhandled failure if exception is not marked as handled.
        /// </summary>
        ~Promise()
        {
            // The finalizer thread runs this check; pending or succeeded promises report nothing,
            // and neither does a failure already marked through SetExceptionHandled or a handler's
            // Handle call.
            if (IsFailed && !HasExceptionBeenHandled)
                Promise.RaiseUnhandledFailure(this, Exception);
        }


        /// <summary>
        /// This is called only from Succeed and Fail, inside the lock.
        /// </summary>
        private void ClearEventHandlers()
        {
            succeeded = null;
            failed = null;
            updated = null;
        }
    }
}
