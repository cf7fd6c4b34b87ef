/*
 * Runs one worker thread that makes resources resident on request. MakeResourcesResidentDeferred
 * wraps each request in a state object, enqueues it, signals the worker and returns that state's
 * promise. The worker peeks at the head of the queue and starts downloads for its resources one at
 * a time through the resource manager. A semaphore sized by MaxConcurrency limits how many
 * downloads run at once. Setting the shared event, on enqueue or dispose, lets the worker preempt
 * the current request and look at the queue again. Background requests also wait until the
 * options' callback allows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Resources.ResidencyManagerInternals;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources
{
    /// <summary>
    /// A default implementation of resource residency manager.
    /// </summary>
    public class ResourceResidencyManager : DisposableObject, IResourceResidencyManager
    {
        /// <summary>
        /// Holds requests that are waiting or in progress; the head is removed only after
        /// ProcessRequest finishes with it or fails.
        /// </summary>
        private RequestQueue requestQueue = new RequestQueue();
        private Thread workerThread;
        /// <summary>
        /// Caps the downloads in flight at MaxConcurrency: a slot is taken for each resource and
        /// given back when that resource's promise settles or its start fails.
        /// </summary>
        private Semaphore concurrencySemaphore;
        /// <summary>
        /// Auto-reset signal raised on enqueue and on dispose. The worker waits on it when idle and
        /// polls it with a zero timeout to detect changes; each successful wait consumes the
        /// signal.
        /// </summary>
        private AutoResetEvent stateChangedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Count of downloads in flight, changed with Interlocked and used here only in trace
        /// output.
        /// </summary>
        private int activeRequests;
        /// <summary>
        /// Volatile so that the flag set by OnDisposed on another thread is seen by the worker's
        /// loops.
        /// </summary>
        private volatile bool isShuttingDown;

        public ResourceResidencyManagerOptions Options { get; }

        protected ILogger Logger { get; }

        public IResourceManager ResourceManager { get; }

        public ResourceResidencyManager(ResourceResidencyManagerOptions options, IResourceManager resourceManager, ILogManager logManager = null)
        {
            Guard.Argument.IsNotNull(options, "options");
            // MaxConcurrency must be positive because it sizes the semaphore below.
            Guard.Argument.IsGreaterThanZero(options.MaxConcurrency, "MaxConcurrency");
            Guard.Argument.IsNotNull(resourceManager, "resourceManager");

            this.Options = options.ToSealed();
            this.ResourceManager = resourceManager;
            this.Logger = logManager.EnsureInstance().GetLogger(GetType());
            
            concurrencySemaphore = new Semaphore(Options.MaxConcurrency, Options.MaxConcurrency);

            // The worker starts at once and is a background thread, so it does not keep the
            // process alive by itself.
            workerThread = new Thread(args => Worker());
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        protected override void OnDisposed()
        {
            // The flag is set before the signal, so the woken worker sees it and exits its loops.
            // Join waits for that before the queue is disposed.
            isShuttingDown = true;
            stateChangedEvent.Set();

            workerThread.Join();
            requestQueue.Dispose();

            base.OnDisposed();
        }

        private void Worker()
        {
            Logger.Info("Worker thread started.");
            while (!isShuttingDown)
            {
                // wait for the event to be set, indicating a new item was pushed into the request queue
                stateChangedEvent.WaitOne();

                ProcessQueue();
            }
            Logger.Info("Worker thread stopped.");
        }

        /// <summary>
        /// Peeks rather than dequeues, so a preempted request stays at the head and is picked up
        /// again on the next pass.
        /// </summary>
        private void ProcessQueue()
        {
            while (!isShuttingDown)
            {
                RequestState currentRequest = null;
                
                // get the head of the request queue without dequeueing it.
                if (!requestQueue.TryPeek(out currentRequest))
                {
                    // queue empty. breaking out of the loop will cause the outer loop to wait for the next item.
                    break;
                }

                if (currentRequest == null)
                {
                    // hm, invalid entry in the request queue returned by TryPeek...?
                    Logger.Warn("Entry in the request queue was null, ignoring.");
                    continue;
                }

                bool dequeueItem = false;

                try
                {
                    // True means every resource of the request has been started; false means it
                    // was preempted, so it stays queued and the loop peeks again.
                    dequeueItem = ProcessRequest(currentRequest);
                }
                catch (Exception exc)
                {
                    Logger.Error("Failed to process request {0}: {1}", currentRequest, exc);
                    // Any error fails the whole request and then removes it, so processing moves
                    // on to the next entry.
                    currentRequest.Fail(new ResourceException(ResourceId.Invalid, "Failed to process request.", exc));
                    dequeueItem = true;
                }

                if (dequeueItem)
                {
                    Logger.Debug("[{0,3}] Removing request.", currentRequest.RequestId);
                    requestQueue.Dequeue();
                }
            }
        }

        /// <summary>
        /// Starts one resource per iteration until the request has none left (returns true) or a
        /// queue change or shutdown preempts it (returns false). Each start takes a semaphore slot
        /// first and returns it when that download's promise settles.
        /// </summary>
        private bool ProcessRequest(RequestState currentRequest)
        {
            Guard.Argument.IsNotNull(currentRequest, "currentRequest");

            while (true)
            {
                // always wait for the throttling callback to return true before sending requests.
                // this allows the app full control over the speed of processing, and allows it to throttle, e.g. during loading screens.
                while (currentRequest.IsBackgroundRequest && !Options.AllowBackgroundMakeResident())
                {
                    // Zero-timeout poll: a new request or shutdown ends the wait for permission;
                    // otherwise the thread sleeps for BackgroundRetryDuration and asks the
                    // callback again.
                    if (isShuttingDown || stateChangedEvent.WaitOne(0))
                    {
                        Logger.Debug("Queue changed. Preempting current background request.");
                        // if the queue is changed in the meantime, break out of the loop to process the next request.
                        // e.g. for background requests taking too long while high priority requests appear on the queue.
                        return false;
                    }

                    // if AllowBackgroundMakeResident() returns false and no new request was received, wait for a while.
                    Thread.Sleep(Options.BackgroundRetryDuration);
                }

                // Foreground requests also yield when the signal is set. Because WaitOne(0)
                // consumed it, the change is picked up by ProcessQueue's loop rather than the
                // outer wait.
                if (stateChangedEvent.WaitOne(0))
                {
                    Logger.Debug("Queue changed. Preempting current request.");
                    // if the queue is changed, break out of the loop to process the next request.
                    return false;
                }

                IResourceMetadata resourceMetadata;
                int requestIndex;
                if (!currentRequest.TryGetNextResource(out resourceMetadata, out requestIndex))
                {
                    // done
                    Logger.Trace("[{0,3}] No more items.", currentRequest.RequestId);
                    return true;
                }
                
                // Blocks the worker while MaxConcurrency downloads are already running.
                concurrencySemaphore.WaitOne();
                Interlocked.Increment(ref activeRequests);
                Logger.Trace("[{0,3}] Semaphore acquired. {1} active request{2}.", currentRequest.RequestId, activeRequests, StringUtils.Pluralize(activeRequests));

                try
                {
                    if (resourceMetadata == null)
                    {
                        throw new ResourceException(ResourceId.Invalid, "Resource residency request contained a null resource metadata entry.");
                    }

                    var resource = ResourceManager.GetResource(resourceMetadata);
                    if (resource == null)
                    {
                        throw new ResourceException(resourceMetadata.ResourceId, string.Format("Failed to get resource infor for \"{0}\".", resourceMetadata.ResourceId));
                    }

                    // A cancelled token throws here, before the download starts. The catch below
                    // returns the slot, and ProcessQueue then fails and removes the request.
                    currentRequest.Request.CancellationToken.GetValueOrDefault().ThrowIfCancellationRequested();
                    currentRequest.GetResidentPathDeferred(resource, requestIndex)
                        .Always(exc => 
                        {
                            // The slot is released in finally so that it comes back even if the
                            // bookkeeping or logging throws.
                            try
                            {
                                Interlocked.Decrement(ref activeRequests);
                                Logger.Trace("[{0,3}] Semaphore released. {1} active request{2}.", currentRequest.RequestId, activeRequests, StringUtils.Pluralize(activeRequests));
                            }
                            catch (Exception exc2)
                            {
                                Logger.Error("[{0,3}] An error occured while finalizing {1}: {2}", currentRequest.RequestId, resourceMetadata.ResourceId, exc2);
                            }
                            finally
                            {
                                concurrencySemaphore.Release();
                            }
                        });
                }
                catch
                {
                    // Undoes the acquisition when starting the resource failed, then rethrows so
                    // that ProcessQueue fails the request.
                    Interlocked.Decrement(ref activeRequests);
                    Logger.Trace("[{0,3}] Semaphore released. {1} active request{2}.", currentRequest.RequestId, activeRequests, StringUtils.Pluralize(activeRequests));
                    concurrencySemaphore.Release();
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public bool IsMakingResourcesResident
        {
            get
            {
                // A request is removed once its last resource has been started, so this can turn
                // false while the final downloads are still running.
                return requestQueue.Count > 0;
            }
        }

        /// <inheritdoc />
        public IPromise MakeResourcesResidentDeferred(MakeResourcesResidentRequestBase request)
        {
            Guard.Argument.IsNotNull(request, "request");
            request = request.ToSealed();

            RequestState queuedRequest = null;
            // The request type picks the state object, and background requests also receive the
            // resource database.
            var bgRequest = request as MakeResourcesResidentBackgroundRequest;
            if (bgRequest != null)
            {
                queuedRequest = new BackgroundRequestState(bgRequest, ResourceManager.ResourceDatabase, Logger);
                Logger.Trace("[{0,3}] Background request created.", queuedRequest.RequestId);
            }

            var resourcesRequest = request as MakeResourcesResidentRequest;
            if (resourcesRequest != null)
            {
                queuedRequest = new ResourcesRequestState(resourcesRequest, Logger);
                Logger.Trace("[{0,3}] Request created.", queuedRequest.RequestId);
            }

            if (queuedRequest != null)
            {
                requestQueue.Enqueue(queuedRequest);
                // Wakes an idle worker; a worker busy with a request sees the signal on its next
                // poll and preempts that request.
                stateChangedEvent.Set();
                return queuedRequest.Promise;
            }

            // Only MakeResourcesResidentBackgroundRequest and MakeResourcesResidentRequest are
            // accepted; any other type ends up here.
            throw new ArgumentException("Unsupported request type.", nameof(request));
        }
    }
}
