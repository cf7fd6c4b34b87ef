using System;
using System.Collections;
using Turbine.Threading;
using Turbine.Unity;

namespace Turbine.Threading.Tasks
{
    /// <summary>
    /// Provides an IDisposable wrapper for a coroutine object.
    /// </summary>
    public class UnityCoroutine
        : UnityEngine.CustomYieldInstruction
        , IDisposable
    {
        /* ========================================================================
         * CustomYieldInstruction Support
         * ------------------------------------------------------------------------ */
        #region CustomYieldInstruction Support

        /// <summary>
        /// Gets a value indicating whether or not a yield instruction should continue to wait.
        /// </summary>
        public override bool keepWaiting
        {
            // Unity keeps a yielding coroutine suspended while this is true; with no monitor
            // (never started or finished) it returns false and the waiter resumes.
            get { return (this.Monitor?.IsRunning).GetValueOrDefault(); }
        }

        #endregion

        /* ========================================================================
         * Initial Construction
         * ------------------------------------------------------------------------ */
        #region Initial Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="UnityCoroutine"/> class.
        /// </summary>
        /// <param name="enumerator">The enumerator to use when starting the coroutine.</param>
        public UnityCoroutine(IEnumerator enumerator)
        {
            Guard.Argument.IsNotNull(enumerator, "enumerator");
            this.Enumerator = enumerator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnityCoroutine"/> class.
        /// </summary>
        /// <param name="generator">The generator to use when starting the coroutine.</param>
        public UnityCoroutine(Func<IEnumerator> generator)
        {
            Guard.Argument.IsNotNull(generator, "generator");
            this.Generator = generator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnityCoroutine"/> class.
        /// </summary>
        /// <param name="enumerable">The enumerable to use when starting the coroutine.</param>
        public UnityCoroutine(IEnumerable enumerable)
        {
            Guard.Argument.IsNotNull(enumerable, "enumerable");
            // Captured as a generator so the enumerable is enumerated anew on every Start.
            this.Generator = () => enumerable.GetEnumerator();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnityCoroutine"/> class.
        /// </summary>
        /// <param name="enumerableAccessor">The enumerableAccessor to use when starting the coroutine.</param>
        public UnityCoroutine(Func<IEnumerable> enumerableAccessor)
        {
            Guard.Argument.IsNotNull(enumerableAccessor, "enumerableAccessor");
            this.Generator = () =>
            {
                var enumerable = enumerableAccessor();
                // The accessor is called only when the coroutine starts, so a null result surfaces
                // then as a state error rather than at construction.
                Guard.State.IsNotNull(enumerable, "Enumerable accessor returned null.");
                return enumerable.GetEnumerator();
            };
        }

        #endregion

        ~UnityCoroutine()
        {
            this.Dispose(false);
        }

        /* ========================================================================
         * Resource Management
         * ------------------------------------------------------------------------ */
        #region Resource Management

        /// <summary>
        /// Gets a value indicating whether or not this instance has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposes of all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes resources in use.
        /// </summary>
        /// <param name="isDisposing">Indicates weather or not the object is being disposed (instead of being collected by GC).</param>
        protected void Dispose(bool isDisposing)
        {
            // Disposing only sets the flag; it neither stops the coroutine nor clears the
            // enumerator.
            if (this.IsDisposed) return;

            this.IsDisposed = true;
        }


        #endregion

        /* ========================================================================
         * Properties and Fields
         * ------------------------------------------------------------------------ */
        #region Properties and Fields

        /// <summary>
        /// Gets the function that will be used to generate the coroutine.
        /// </summary>
        public Func<IEnumerator> Generator { get; private set; }

        /// <summary>
        /// Gets the enumerator for the coroutine.
        /// </summary>
        IEnumerator Enumerator { get; set; }

        /// <summary>
        /// Gets the monitor for the coroutine.
        /// </summary>
        CoroutineMonitor Monitor { get; set; }

        /// <summary>
        /// Gets the coroutine.
        /// </summary>
        UnityEngine.Coroutine Coroutine { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not the coroutine can be started.
        /// </summary>
        public bool CanStart
        {
            // A coroutine built from a bare enumerator can be started once; after completion the
            // enumerator is cleared and, with no generator, CanStart becomes false.
            get { return this.IsStopped && (this.Generator != null || this.Enumerator != null); }
        }

        /// <summary>
        /// Gets a value indicating whether or not the coroutine is currently executing.
        /// </summary>
        public bool IsRunning
        {
            get { return (this.Monitor?.IsRunning).GetValueOrDefault(); }
        }

        /// <summary>
        /// Gets a value indicating whether or not the coroutine is currently stopped.
        /// </summary>
        public bool IsStopped
        {
            get { return !this.IsRunning; }
        }

        #endregion

        /* ========================================================================
         * Public Methods
         * ------------------------------------------------------------------------ */
        #region Public Methods

        /// <summary>
        /// Starts the coroutine.
        /// </summary>
        /// <returns>The current instance for inline coding.</returns>
        public UnityCoroutine Start()
        {
            // if we are already running stop
            if (this.IsRunning) return this;

            // if we don't have an enumerator, create one.
            if (this.Enumerator == null)
            {
                Guard.State.IsNotNull(this.Generator, "No enumerator is available to start.");
                // A generator gives a fresh enumerator per start, so a finished coroutine built
                // from a generator can be restarted.
                this.Enumerator = this.Generator();
            }

            // create a monitor for the enumerator
            this.Monitor = new CoroutineMonitor(this.Enumerator);

            // remove the enumerator when the monitor finishes
            this.Monitor.Completed += (a, b) =>
            {
                // Clearing these on completion makes IsRunning false and forces the next Start to
                // regenerate the enumerator.
                this.Coroutine = null;
                this.Enumerator = null;
                this.Monitor = null;
            };

            // start the monitor on the main thread
            MonoBehaviourHost.Instance.InvokeOnMainThread(() => 
            {
                // The host coroutine is started inside the main-thread callback, so Coroutine
                // stays null until that callback has run.
                this.Coroutine = MonoBehaviourHost.Instance.StartCoroutine(this.Monitor.Wait());
            }, false);

            return this;
        }

        #endregion
    }
}
