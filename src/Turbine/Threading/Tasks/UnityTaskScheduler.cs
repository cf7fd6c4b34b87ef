/*
 * Adapts the singleton MonoBehaviourHost to the scheduler interfaces: it queues actions for the
 * main thread, starts coroutines, and re-raises the host's tick, pause, unpause and exit
 * notifications with itself as sender. Each event subscribes to the host lazily when its first
 * handler arrives and unsubscribes when the combined delegate becomes null, so an idle scheduler
 * leaves nothing attached to the host. Disposal drops all handlers and detaches from the host. The
 * StartCoroutine overloads are static and wrap their argument in a UnityCoroutine that starts
 * immediately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Unity;

namespace Turbine.Threading.Tasks
{
    /// <summary>
    /// Provides a task scheduler that uses Unity's <see cref="MonoBehaviourHost"/>.
    /// </summary>
    public class UnityTaskScheduler
        : DisposableObject
        , IUnityTaskScheduler
        , ITaskScheduler
    {
        /// <summary>
        /// Log is a static field, so it is initialized before this constructor body runs and can be
        /// used below.
        /// </summary>
        public UnityTaskScheduler()
        {
            // force the creation of the MonoBehaviourHost on the main thread.
            var host = MonoBehaviourHost.Instance;
            Log.Trace("Forced creation of the MonoBehaviourHost \"{0}\" on the Unity thread.", host.name);
        }

        /// <summary>
        /// Provides internal logging.
        /// </summary>
        protected static ILogger Log = LogManager.GetLogger<UnityTaskScheduler>();

        /* ========================================================================
         * IUnityTaskScheduler implementation
         * ------------------------------------------------------------------------ */
        #region IUnityTaskScheduler implementation

        /// <summary>
        /// Raised when Unity updates.
        /// </summary>
        EventHandler<EventArgs> update;
        event EventHandler<EventArgs> IUnityTaskScheduler.Update
        {
            add
            {
                // CheckDisposed guards only the add accessors; removing a handler still works
                // after disposal.
                this.CheckDisposed();

                // Null handlers are ignored, so they never trigger the host subscription.
                if (value != null)
                {
                    // Subscribing only when going from no handlers to one keeps at most one copy
                    // of OnUnityUpdate on the host's Tick, however many listeners are added.
                    if (this.update == null)
                    {
                        // only register if we have a listener
                        MonoBehaviourHost.Instance.Tick += this.OnUnityUpdate;
                    }

                    this.update += value;
                }
            }
            remove
            {
                // Removing a handler that is not attached leaves the delegate unchanged; the host
                // is detached only once no handlers remain.
                this.update -= value;

                if (this.update == null)
                {
                    MonoBehaviourHost.Instance.Tick -= this.OnUnityUpdate;
                }
            }
        }

        void OnUnityUpdate(object sender, EventArgs e)
        {
            // The null-conditional reads the delegate once, so a handler removed during the tick
            // cannot cause a null dereference here.
            this.update?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when Unity pauses.
        /// </summary>
        EventHandler<EventArgs> paused;
        event EventHandler<EventArgs> IUnityTaskScheduler.Paused
        {
            add
            {
                this.CheckDisposed();

                if (this.paused == null)
                {
                    // only register if we have a listener
                    MonoBehaviourHost.Instance.Paused += this.OnUnityPaused;
                }

                this.paused += value;
            }
            remove
            {
                this.paused -= value;
                if (this.paused == null)
                {
                    MonoBehaviourHost.Instance.Paused -= this.OnUnityPaused;
                }
            }
        }

        void OnUnityPaused(object sender, EventArgs e)
        {
            this.paused?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when Unity unpauses.
        /// </summary>
        EventHandler<EventArgs> unpaused;
        event EventHandler<EventArgs> IUnityTaskScheduler.Unpaused
        {
            add
            {
                this.CheckDisposed();

                if (this.unpaused == null)
                {
                    // only register if we have a listener
                    MonoBehaviourHost.Instance.Unpaused += this.OnUnityUnpaused;
                }

                this.unpaused += value;
            }
            remove
            {
                this.unpaused -= value;
                if (this.unpaused == null)
                {
                    MonoBehaviourHost.Instance.Unpaused -= this.OnUnityUnpaused;
                }
            }
        }

        void OnUnityUnpaused(object sender, EventArgs e)
        {
            this.unpaused?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when Unity destroys <see cref="MonoBehaviourHost"/>.
        /// </summary>
        EventHandler<EventArgs> exiting;
        event EventHandler<EventArgs> IUnityTaskScheduler.Exiting
        {
            add
            {
                this.CheckDisposed();

                if (this.exiting == null)
                {
                    // only register if we have a listener
                    MonoBehaviourHost.Instance.Exiting += this.OnUnityExiting;
                }

                this.exiting += value;
            }
            remove
            {
                this.exiting -= value;
                if (this.exiting == null)
                {
                    MonoBehaviourHost.Instance.Exiting -= this.OnUnityExiting;
                }
            }
        }

        void OnUnityExiting(object sender, EventArgs e)
        {
            this.exiting?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a value indicating whether or not the current thread is the Unity thread.
        /// </summary>
        public bool IsUnityThread
        {
            // Reads the host's static flag and does not go through Instance.
            get { return MonoBehaviourHost.IsUnityThread; }
        }

        /// <summary>
        /// Queues the task to be executed on Unity's main thread.
        /// </summary>
        /// <param name="action">The task to execute.</param>
        public void QueueTask(Action action)
        {
            this.CheckDisposed();
            // After the disposal check, the action is handed to the host's main-thread queue.
            MonoBehaviourHost.Instance.InvokeOnMainThread(action, false);
        }

        #endregion

        /* ========================================================================
         * Disposal
         * ------------------------------------------------------------------------ */
        #region Disposal

        /// <summary>
        /// Called when the object has been disposed.
        /// </summary>
        protected override void OnDisposed()
        {
            base.OnDisposed();

            // The handler lists are cleared outright, so later remove calls find null and only
            // repeat the host unsubscription, which is harmless.
            this.update = null;
            this.paused = null;
            this.unpaused = null;
            this.exiting = null;

            // Detaching from all four host events runs unconditionally, because removing a handler
            // that was never attached has no effect.
            MonoBehaviourHost.Instance.Tick -= this.OnUnityUpdate;
            MonoBehaviourHost.Instance.Paused -= this.OnUnityPaused;
            MonoBehaviourHost.Instance.Unpaused -= this.OnUnityUnpaused;
            MonoBehaviourHost.Instance.Exiting -= this.OnUnityExiting;
        }

        #endregion

        /* ========================================================================
         * StartCoroutine
         * ------------------------------------------------------------------------ */
        #region StartCoroutine

        UnityCoroutine IUnityTaskScheduler.StartCoroutine(Func<IEnumerator> generator)
        {
            // The interface method forwards to the static Func overload, so instance starts and
            // static starts behave the same.
            return StartCoroutine(generator);
        }

        /// <summary>
        /// Each overload builds a new UnityCoroutine and calls Start, which returns that same
        /// object after queuing the actual launch onto the main thread.
        /// </summary>
        public static UnityCoroutine StartCoroutine(IEnumerator enumerator)
        {
            Guard.Argument.IsNotNull(enumerator, "enumerator");
            var coroutine = new UnityCoroutine(enumerator);
            return coroutine.Start();
        }

        public static UnityCoroutine StartCoroutine(Func<IEnumerator> generator)
        {
            Guard.Argument.IsNotNull(generator, "generator");
            var coroutine = new UnityCoroutine(generator);
            return coroutine.Start();
        }

        /// <summary>
        /// The enumerable is not enumerated here; UnityCoroutine.Start calls GetEnumerator on it
        /// when it launches.
        /// </summary>
        public static UnityCoroutine StartCoroutine(IEnumerable enumerable)
        {
            Guard.Argument.IsNotNull(enumerable, "enumerable");
            var coroutine = new UnityCoroutine(enumerable);
            return coroutine.Start();
        }

        #endregion
    }
}
