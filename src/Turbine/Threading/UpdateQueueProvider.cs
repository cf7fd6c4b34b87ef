using System;
using System.Collections;
using System.Collections.Generic;
using Turbine.Net;
using Turbine.Threading.Tasks;

namespace Turbine.Threading
{
    /// <summary>
    /// Provides a group of <see cref="ActionQueue"/>s that gets processed during Unity's update cycle.
    /// </summary>
    public class UpdateQueueProvider
        : DisposableObject
        , IUpdateQueueProvider
    {
        /* ========================================================================
         * Initial Construction
         * ------------------------------------------------------------------------ */
        #region Initial Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateQueueProvider"/> class.
        /// </summary>
        /// <param name="unityTaskScheduler">Unity task scheduler to update this instance off of.</param>
        public UpdateQueueProvider(IUnityTaskScheduler unityTaskScheduler = null)
        {
            // Assigning through the property rather than the field runs the subscribe logic, so
            // passing a scheduler here hooks OnUpdate immediately; null leaves the queues
            // unprocessed until a scheduler is set.
            this.UnityTaskScheduler = unityTaskScheduler;
        }

        #endregion

        /* ========================================================================
         * Unity Updating
         * ------------------------------------------------------------------------ */
        #region Unity Updating

        IUnityTaskScheduler unityTaskScheduler;

        /// <summary>
        /// Unity task scheduler to update this instance off of.
        /// </summary>
        public IUnityTaskScheduler UnityTaskScheduler
        {
            get { return this.unityTaskScheduler; }
            set
            {
                // check if the value has changed
                if (this.unityTaskScheduler == value) return;

                // deregister the old scheduler
                if (this.unityTaskScheduler != null)
                {
                    // Unsubscribing before swapping keeps one instance from being driven by two
                    // schedulers and processing its queues twice per frame.
                    this.unityTaskScheduler.Update -= this.OnUpdate;
                }

                this.unityTaskScheduler = value;

                // register the new scheduler
                if (this.unityTaskScheduler != null)
                {
                    this.unityTaskScheduler.Update += this.OnUpdate;
                }
            }
        }

        /// <summary>
        /// Called when Unity updates.
        /// </summary>
        void OnUpdate(object sender, EventArgs e)
        {
            // Adding or removing a queue from inside a queued action during this loop changes the
            // dictionary mid-enumeration, which makes the enumerator throw.
            foreach (var kvp in this.updateQueues)
            {
                var queueInfo = kvp.Value;
                // Each queue's budget is restarted every frame, so the time constraint is a
                // per-frame allowance, not a running total.
                queueInfo.TimeConstraint.Reset();
                queueInfo.Queue.Process(queueInfo.TimeConstraint);
            }
        }

        #endregion

        /* ========================================================================
         * Queues
         * ------------------------------------------------------------------------ */
        #region Queues

        IDictionary<string, QueueInfo> updateQueues
            = new Dictionary<string, QueueInfo>();

        public IEnumerable<string> QueueNames
        {
            get { return this.updateQueues.Keys; }
        }

        public IActionQueue this[string queueName]
        {
            get
            {
                QueueInfo queueInfo;
                this.updateQueues.TryGetValue(queueName, out queueInfo);

                // Returns null for an unknown name instead of throwing.
                return queueInfo?.Queue;
            }
        }

        public void AddQueue(string queueName, IActionQueue queue, TimeSpan timeConstraint)
        {
            // Dictionary.Add throws on a duplicate name, so a queue name can be registered only
            // once.
            this.updateQueues.Add(queueName, new QueueInfo(queue, timeConstraint));
        }

        public bool RemoveQueue(string queueName)
        {
            // Returns false when no queue had that name.
            return this.updateQueues.Remove(queueName);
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
            // release our reference to the unity task scheduler
            this.UnityTaskScheduler = null;

            base.OnDisposed();
        }

        /// <summary>
        /// Pairs a queue with its own time budget so each queue gets a separate slice of each
        /// frame.
        /// </summary>
        class QueueInfo
        {
            public IActionQueue Queue { get; }
            public TimeConstraint TimeConstraint { get; }

            public QueueInfo(IActionQueue queue, TimeSpan duration)
                : this(queue, new TimeConstraint(duration))
            { }

            public QueueInfo(IActionQueue queue, TimeConstraint timeConstraint)
            {
                Guard.Argument.IsNotNull(queue, "queue");
                Guard.Argument.IsNotNull(timeConstraint, "timeConstraint");

                this.Queue = queue;
                this.TimeConstraint = timeConstraint;
            }
        }

        #endregion
    }
}
