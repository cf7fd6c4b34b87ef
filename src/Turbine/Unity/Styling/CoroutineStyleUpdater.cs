/*
 * Applies pending style updates over several frames from one Unity coroutine, spending about
 * MaxProcessingTime per frame. A refresh request starts the coroutine only when none is running.
 * The coroutine waits one frame, then calls GetNextObject until HasGameObjectsToProcess is false,
 * updating each object with a shared component lookup. When the time budget is used up, it clears
 * the lookup cache, closes the profiling capture and yields a frame, then opens a new capture and
 * restarts the stopwatch.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Turbine.Diagnostics;
using Turbine.Logging;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Provides functionality for updating styles using a Unity <see cref="UnityEngine.Coroutine"/>.
    /// </summary>
    public class CoroutineStyleUpdater : StyleUpdaterBase
    {
        /// <summary>
        /// Gets the default shared instance (using the <see cref="UnityEngine.Coroutine"/> as method for refresh the style rules).
        /// </summary>
        public static readonly IStyleUpdater Default = new CoroutineStyleUpdater();

        private static readonly ProfileRegionId UpdateStylesCoroutineProfileId = ProfileRegionId.Create<CoroutineStyleUpdater>("UpdateStylesCoroutine");

        private CachingComponentLookup componentLookup = new CachingComponentLookup();

        /// <summary>
        /// Set when the coroutine starts and cleared when its loop finds nothing left to process;
        /// while it is set, further refresh requests start no second coroutine.
        /// </summary>
        private bool coroutineRunning;

        protected override void OnRefreshRequested()
        {
            if (!this.coroutineRunning)
            {
                this.coroutineRunning = true;
                MonoBehaviourHost.Instance.StartCoroutine(this.UpdateStylesCoroutine());
            }
        }

        private IEnumerator UpdateStylesCoroutine()
        {
            var log = LogManager.Current.EnsureInstance().GetLogger<CoroutineStyleUpdater>();

            // Waiting one frame first lets refresh requests made later in this frame be handled by
            // this same run.
            yield return null;

            var updateCapture = StyleSystem.Current?.Profiler?.Capture(UpdateStylesCoroutineProfileId);
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            this.componentLookup.ClearCache();
            while (this.HasGameObjectsToProcess)
            {
                GameObject current = null;
                try
                {
                    current = this.GetNextObject();
                    // A null object is skipped before the time check, so it never causes a yield.
                    if (current == null)
                        continue;

                    // Skip instances scheduled for refresh explicitly (and update later).
                    if (!this.IsScheduledForRefresh(current))
                        this.UpdateStyles(current, this.componentLookup);
                }
                catch (Exception e)
                {
                    // An exception from one object is logged and the loop moves on to the next, so
                    // one failing object does not stop the rest.
                    log.Error("An error occured while updating the styles of \"{0}\": {1}",
                        current?.name ?? "(null)", e);
                }

                // If the budget has been exceeded, remember to continue after the yield.
                if (stopWatch.Elapsed > this.MaxProcessingTime)
                {
                    try
                    {
                        // The cache is cleared before yielding so that no looked-up components are
                        // carried across a frame.
                        this.componentLookup.ClearCache();
                        updateCapture?.Dispose();
                    }
                    catch (Exception)
                    {
                        log.Error("An error occured cleaning up before yield.");
                    }
                    yield return null;

                    try
                    {
                        // A new capture and a restarted stopwatch give each frame its own budget.
                        updateCapture = StyleSystem.Current?.Profiler?.Capture(UpdateStylesCoroutineProfileId);
                        stopWatch.Reset();
                        stopWatch.Start();
                    }
                    catch (Exception)
                    {
                        log.Error("An error occured resuming after yield.");
                    }
                }
            }
            this.coroutineRunning = false;

            updateCapture?.Dispose();
        }
    }
}
