/*
 * Base class for promises that keep their outcome in one ResultEventArgs field: null means
 * pending, and Succeed or Fail set it once under a lock, invoke the stored handlers, then drop
 * them. Subscribing after completion calls the handler at once with the stored result when the
 * outcome matches, so callers need not check state before subscribing. Static helpers hand out
 * lightweight already-completed promises. A failed promise that is collected without its exception
 * marked handled reports it through the static UnhandledFailure event.
 */
namespace Turbine.Threading.Deferrable {
    using System;

    public abstract class Promise : IPromise, IPromiseBase {
        public static event EventHandler<UnhandledFailureEventArgs> UnhandledFailure;
        /// <summary>
        /// Holds no per-caller state, so this one instance serves every caller of FromSuccess.
        /// </summary>
        public static IPromise Success = new LightWeightSucceededPromise();

        private ResultEventArgs resultEventArgs;
        private EventHandler<ResultEventArgs> succeeded;
        private EventHandler<ResultEventArgs> failed;
        private EventHandler<PromiseUpdateEventArgs> updated;
        private readonly object synchronizationObject = new object();

        protected Promise() { 
        }

        /// <summary>
        /// Runs on the finalizer thread when the promise is collected, so UnhandledFailure handlers
        /// may be invoked from that thread.
        /// </summary>
        ~Promise() {
            if (IsFailed && !HasExceptionBeenHandled) {
                RaiseUnhandledFailure(this, Exception);
            }
        }

        public static IPromise FromSuccess() {
            return Success;
        }

        public static IPromise<T> FromValue<T>(T value) {
            return Promise<T>.FromValue(value);
        }
        
        public static IPromise FromException(Exception exception) {
            return new LightWeightFailedPromise(exception);
        }

        internal static void RaiseUnhandledFailure(object source, Exception exception) {
            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var handler = UnhandledFailure;
            if (handler != null) {
                handler(source, new UnhandledFailureEventArgs(exception));
            }
        }

        /// <summary>
        /// The pending check under the lock makes a second resolution attempt, from either Succeed
        /// or Fail, fail the guard instead of overwriting the result.
        /// </summary>
        protected void Succeed() {
            lock (synchronizationObject) {
                Guard.State.IsTrue(IsPending, "Promise has already been resolved.");

                // Stored before the handlers run, so handlers see the promise as completed, and a
                // subscription made inside a handler on this thread is served at once because the
                // lock is reentrant.
                resultEventArgs = ResultEventArgs.Success;

                OnSucceeded(resultEventArgs);
                // Dropping the handlers after their only invocation releases their targets; later
                // subscriptions never touch these fields.
                ClearEventHandlers();
            }
        }

        protected void Fail(Exception exception) {
            lock (synchronizationObject) {
                Guard.State.IsTrue(IsPending, "Promise has already been resolved.");

                resultEventArgs = new ResultEventArgs(exception);

                OnFailed(resultEventArgs);
                ClearEventHandlers();
            }
        }

        /// <summary>
        /// Neither locked nor state-checked: it invokes whatever Updated handlers are attached at
        /// that moment, which is none after completion since they are cleared.
        /// </summary>
        protected void Notify(object updatedArgs) {
            OnUpdated(new PromiseUpdateEventArgs(updatedArgs));
        }

        private void ClearEventHandlers() {
            succeeded = null;
            failed = null;
            updated = null;
        }

        /// <summary>
        /// Null while pending and after success.
        /// </summary>
        public Exception Exception {
            get { return resultEventArgs?.Exception; }
        }

        /// <summary>
        /// False while pending or after success.
        /// </summary>
        public bool HasExceptionBeenHandled {
            get { return resultEventArgs?.HasFailureBeenHandled ?? false; }
        }

        public PromiseState State {
            get {
                return resultEventArgs == null ? PromiseState.Pending
                     : resultEventArgs.Exception == null ? PromiseState.Succeeded
                     : PromiseState.Failed;
            }
        }

        public bool IsCompleted {
            get { return resultEventArgs != null; }
        }

        public bool IsSucceeded {
            get { return IsCompleted && resultEventArgs.Exception == null; }
        }

        public bool IsFailed {
            get { return IsCompleted && resultEventArgs.Exception != null; }
        }

        public bool IsPending {
            get { return resultEventArgs == null; }
        }

        public event EventHandler<ResultEventArgs> Succeeded {
            add {
                lock (synchronizationObject) {
                    // A late subscriber is called synchronously, inside the lock, with the stored
                    // result only if the promise succeeded; otherwise it is discarded rather than
                    // stored.
                    if (IsCompleted) {
                        if (IsSucceeded) value(this, resultEventArgs);
                    }
                    else {
                        succeeded += value;
                    }
                }
            }
            remove {
                lock (synchronizationObject) {
                    // After completion the handler list is already cleared, so removal does
                    // nothing.
                    if (!IsCompleted) succeeded -= value;
                }
            }
        }

        protected virtual void OnSucceeded(ResultEventArgs args) {
            succeeded?.Invoke(this, args);
        }

        public event EventHandler<ResultEventArgs> Failed {
            add {
                lock (synchronizationObject) {
                    if (IsCompleted) {
                        if (IsFailed) value(this, resultEventArgs);
                    }
                    else {
                        failed += value;
                    }
                }
            }
            remove {
                lock (synchronizationObject) {
                    if (!IsCompleted) failed -= value;
                }
            }
        }

        protected virtual void OnFailed(ResultEventArgs args) {
            failed?.Invoke(this, args);
        }

        /// <summary>
        /// Progress handlers added after completion are ignored because no update can follow.
        /// </summary>
        public event EventHandler<PromiseUpdateEventArgs> Updated {
            add {
                lock (synchronizationObject) {
                    if (!IsCompleted) updated += value;
                }
            }
            remove {
                lock (synchronizationObject) {
                    if (!IsCompleted) updated -= value;
                }
            }
        }

        protected virtual void OnUpdated(PromiseUpdateEventArgs args) {
            updated?.Invoke(this, args);
        }

        /// <summary>
        /// Not locked; needs a completed failure, so calling it while pending or after success
        /// fails the guard.
        /// </summary>
        public void SetExceptionHandled() {
            Guard.State.IsTrue(IsFailed, "Promise has to have failed in order to mark exception as handled.");

            resultEventArgs.Handle();
        }

        /// <summary>
        /// Stateless completed success: each Succeeded subscriber is called immediately on add and
        /// nothing is kept, while Failed and Updated subscriptions are ignored.
        /// </summary>
        private class LightWeightSucceededPromise : IPromise, IPromiseBase {
            public Exception Exception {
                get { return null; }
            }

            public bool HasExceptionBeenHandled {
                get { return false; }
            }

            public bool IsCompleted {
                get { return true; }
            }

            public bool IsFailed {
                get { return false; }
            }

            public bool IsSucceeded {
                get { return true; }
            }

            public bool IsPending {
                get { return false; }
            }

            public PromiseState State {
                get { return PromiseState.Succeeded; }
            }

            public event EventHandler<ResultEventArgs> Failed {
                add { }
                remove { }
            }

            public event EventHandler<ResultEventArgs> Succeeded {
                add { value(this, ResultEventArgs.Success); }
                remove { }
            }

            public event EventHandler<PromiseUpdateEventArgs> Updated {
                add { }
                remove { }
            }

            /// <summary>
            /// IsFailed is false here, so this guard condition never holds.
            /// </summary>
            public void SetExceptionHandled() {
                Guard.State.IsTrue(IsFailed, "Promise has to have failed in order to mark exception as handled.");
            }
        }

        /// <summary>
        /// Completed failure that does not derive from Promise, so no finalizer reports an
        /// unhandled exception through UnhandledFailure. Each Failed subscription is called at once
        /// with the same ResultEventArgs, so marking it handled is seen by every subscriber.
        /// </summary>
        private class LightWeightFailedPromise : IPromise, IPromiseBase {
            private readonly ResultEventArgs resultEventArgs;

            public LightWeightFailedPromise(Exception exception) {
                Guard.Argument.IsNotNull(exception, "exception");

                resultEventArgs = new ResultEventArgs(exception);
            }

            public Exception Exception {
                get { return resultEventArgs.Exception; }
            }

            public bool HasExceptionBeenHandled {
                get { return resultEventArgs.HasFailureBeenHandled; }
            }

            public bool IsCompleted {
                get { return true; }
            }

            public bool IsFailed {
                get { return true; }
            }

            public bool IsSucceeded {
                get { return false; }
            }

            public bool IsPending {
                get { return false; }
            }

            public PromiseState State {
                get { return PromiseState.Failed; }
            }

            public event EventHandler<ResultEventArgs> Failed {
                add { value(this, resultEventArgs); }
                remove { }
            }

            public event EventHandler<ResultEventArgs> Succeeded {
                add { }
                remove { }
            }

            public event EventHandler<PromiseUpdateEventArgs> Updated {
                add { }
                remove { }
            }

            public void SetExceptionHandled() {
                Guard.State.IsTrue(IsFailed, "Promise has to have failed in order to mark exception as handled.");

                resultEventArgs.Handle();
            }
        }
    }
}
