/*
 * Base for downloadable requests: tracks identity, priority, state, timing and outcome, and raises
 * lifecycle events. BeginDownload is an iterator that a caller steps. It marks the request
 * Started, runs the subclass's OnDownload coroutine, stores any exception thrown while stepping
 * it, and then calls EndDownload. EndDownload records the duration, sets Completed, raises
 * Succeeded or Failed depending on whether Exception is set, and then raises Completed. Two
 * requests are equal only when they share the id taken from a static counter at construction.
 */
using System;
using System.Collections;

namespace Turbine.Net.Downloads
{
    public abstract class DownloadRequest : IDisposable
    {
        #region Constructor

        public DownloadRequest()
        {
            // Each new request takes the next counter value: the first gets 1, the second 2, so
            // ids differ per instance.
            this.id = ++nextId;

            this.CreationTime = DateTime.Now;

            this.State = DownloadRequestState.NotStarted;

            // StartTime stays at MinValue and Duration at zero until the request is started and
            // ended.
            this.StartTime = DateTime.MinValue;
            this.Duration = TimeSpan.Zero;
        }

        #endregion

        #region Equality

        private static int nextId = 0;

        private int id;

        /// <summary>
        /// Equality and GetHashCode both use the id alone, so hash-based collections treat each
        /// request as distinct.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DownloadRequest other))
            {
                return false;
            }
            return this.id == other.id;
        }

        public override int GetHashCode()
        {
            return this.id;
        }

        #endregion

        #region Processing

        /// <summary>
        /// Being an iterator, none of this runs until the caller's first MoveNext, so StartTime is
        /// the moment stepping begins, not the moment of the call.
        /// </summary>
        internal IEnumerable BeginDownload(DownloadContext context = null)
        {
            {
                this.StartTime = DateTime.Now;
                this.Duration = TimeSpan.Zero;

                this.State = DownloadRequestState.Started;
                this.OnStarted(EventArgs.Empty);

                var enumerator = this.OnDownload(context ?? DownloadContext.Default);
                while (true)
                {
                    // Only MoveNext is wrapped, because C# forbids yield return inside a try that
                    // has a catch. A thrown exception ends the loop and becomes the request's
                    // Exception, so EndDownload still runs.
                    try
                    {
                        if (!enumerator.MoveNext())
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Exception = ex;
                        break;
                    }
                    // Passes on whatever the subclass yields, for example null once per frame in
                    // the WWW-based requests.
                    yield return enumerator.Current;
                }
            }
            // Reached when the coroutine finishes or throws; a caller that stops enumerating early
            // never gets here.
            this.EndDownload();
        }

        internal void EndDownload()
        {
            this.Duration = DateTime.Now - this.StartTime;

            this.State = DownloadRequestState.Completed;
            // Exception may have been set by the subclass, by the catch in BeginDownload or by
            // EndDownload(Exception); null counts as success.
            if (this.Exception is null)
            {
                this.OnSucceeded(EventArgs.Empty);
            }
            else
            {
                this.OnFailed(new DownloadRequestFailedEventArgs(this, this.Exception));
            }

            this.OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Lets other code finish a request that never ran; the batch uses it to end queued members
        /// it cancelled.
        /// </summary>
        protected internal void EndDownload(Exception exception)
        {
            this.Exception = exception;
            this.EndDownload();
        }

        protected abstract IEnumerator OnDownload(DownloadContext context);

        #endregion

        #region State Information

        public DateTime CreationTime { get; }

        public int Priority { get; set; }

        /// <summary>
        /// Defaults to the user-set Priority; subclasses can override it to rank themselves
        /// differently.
        /// </summary>
        protected internal virtual int SystemPriority
        {
            get
            {
                return Priority;
            }
        }

        protected internal virtual bool UsesConcurrencySlot
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region State

        DownloadRequestState state;

        public DownloadRequestState State
        {
            get
            {
                return state;
            }
            protected internal set
            {
                // Assigning the current state again raises no event.
                if (state == value)
                {
                    return;
                }
                state = value;
                this.OnStateChanged(EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> StateChanged;

        protected virtual void OnStateChanged(EventArgs args)
        {
            _ = this.StateChanged;
        }

        #endregion

        #region Result

        public DateTime StartTime { get; private set; }

        public TimeSpan Duration { get; private set; }

        public Exception Exception { get; protected internal set; }

        #endregion

        #region Convenience State Checks

        public bool IsStarted
        {
            get
            {
                return this.State == DownloadRequestState.Started;
            }
        }

        public bool IsDownloading
        {
            get
            {
                return this.State == DownloadRequestState.Downloading;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return this.State == DownloadRequestState.Completed;
            }
        }

        public bool HasFailed
        {
            get
            {
                // A stored Exception counts as failure only once the state is Completed.
                return this.IsCompleted && Exception != null;
            }
        }

        #endregion

        #region Public Events

        public event EventHandler<EventArgs> Started;

        protected virtual void OnStarted(EventArgs args)
        {
            this.Started?.Invoke(this, args);
        }

        public event EventHandler<EventArgs> Succeeded;

        protected virtual void OnSucceeded(EventArgs args)
        {
            this.Succeeded?.Invoke(this, args);
        }

        public event EventHandler<DownloadRequestFailedEventArgs> Failed;

        protected virtual void OnFailed(DownloadRequestFailedEventArgs args)
        {
            this.Failed?.Invoke(this, args);
        }

        /// <summary>
        /// Handlers added through the Completed event are kept in this field, which OnCompleted
        /// invokes.
        /// </summary>
        public EventHandler<EventArgs> completed;

        public event EventHandler<EventArgs> Completed
        {
            add {
                completed += value;
            }
            remove {
                completed -= value;
            }
        }

        protected virtual void OnCompleted(EventArgs args)
        {
            this.completed?.Invoke(this, args);
        }

        #endregion

        #region Description

        public abstract string Description { get; }

        #endregion

        #region IDisposable Members

        ~DownloadRequest()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both explicit disposal and the finalizer go through here, so subclasses release
        /// resources in OnDisposed.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            this.OnDisposed();

            if (isDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void OnDisposed()
        {

        }

        #endregion
    }
}
