/*
 * A feedback panel stack that sends pushes through a priority queue instead of pushing at once.
 * Awake registers the stack with PanelViewService. PushPanel adds a queue entry whose action
 * performs the push later, and returns a promise that mirrors the push result.
 */
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient {
    public class FeedbackStack : PanelViewStack {
        public FeedbackStack() : base() { }

        private Turbine.Logging.ILogger Log { get; set; }
        #region Behaviour Lifecycle
        protected override void Awake() {
            Log = LogManager.GetLogger<FeedbackStack>();
            ServiceProvider.Current.GetRequiredService<PanelViewService>().RegisterFeedbackStack(this);
        }
        #endregion

        #region Panel Queueing/Priority
        /// <summary>
        /// The returned promise settles only when the queue runs the entry. It then succeeds with
        /// the opened view, or fails with the push's exception, which is logged as warnings.
        /// gameMode defaults to eGameMode.Invalid and is passed to the queue unchanged.
        /// </summary>
        public IPromise<PanelView> PushPanel(PanelOptions panelOptions, global::FeedbackPriority priority, eGameMode gameMode = eGameMode.Invalid) {
            var d = new Deferred<PanelView>();
            FeedbackPriorityQueue.Current.AddActionPriorityQueueEntry<PanelPriorityQueueEntry>(
                () => { //This pushes the panel.
                    PushPanelDeferred(panelOptions)
                        .Then((PanelView view) => {
                            Log.Debug("FeedbackStack - Opened a panel {0}", panelOptions.panelType);
                            d.Succeed(view);
                        })
                        .Catch((ex) => { // Failed to push Panel.
                            Log.Warn("{0}", ex);
                            Log.Warn("FeedbackStack - Failed Opening a panel {0}", panelOptions.panelType);
                            d.Fail(ex);
                        })
                    ;
                }, priority, gameMode
            );

            return d.Promise;
        }
        #endregion

        /// <summary>
        /// Re-declared with new so that callers holding this type reach the base push directly,
        /// bypassing the queue.
        /// </summary>
        public new IPromise<PanelView> PushPanelDeferred(PanelOptions panelOptions) {
            return base.PushPanelDeferred(panelOptions);
        }
    }
}
