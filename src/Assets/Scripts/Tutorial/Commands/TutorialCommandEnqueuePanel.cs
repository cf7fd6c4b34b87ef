/*
 * Queues the panel named by the stage and finishes once the queue reports that panel as current.
 * If Enum.Parse rejects the name, it throws before the queue subscription is made, so a Failed
 * command leaves no handler behind.
 */
using Assets.Scripts.Tutorial;
using GameClient;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Commands
{
    public partial class TutorialCommandEnqueuePanel : TutorialCommandBase
    {
        /// <summary>
        /// Must equal the property name that the queue raises for its current panel type, or the
        /// handler never reacts.
        /// </summary>
        protected const string PropertyNameCurrentPanelType = "CurrentPanelType";
        private PanelViewQueue queue;
        private PanelType panelType;

        public TutorialCommandEnqueuePanel() : base()
        {
        }

        protected override void OnEnterStage()
        {
            // The stage name is the panel type; the stage finishes once the panel queue shows it.
            this.panelType = (PanelType)System.Enum.Parse(typeof(PanelType), this.stage.Name);
            this.queue = PanelViewService.Current.PanelViewQueue;
            // The handler is subscribed before enqueueing, so a change raised during EnqueuePanel
            // is not missed.
            this.queue.PropertyChanged += this.Queue_PropertyChanged;

            PanelOptions options = new PanelOptions();
            options.panelType = this.panelType;
            this.queue.EnqueuePanel(options);
            // Covers a panel that is already current when the call returns, a case in which no
            // later event may arrive.
            this.FinishIfCurrent();
        }

        private void Queue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyNameCurrentPanelType)
            {
                this.FinishIfCurrent();
            }
        }

        private void FinishIfCurrent()
        {
            // The Running check stops a second Finish when both the event and the direct check see
            // the panel.
            if (this.currentState == State.Running && this.queue.CurrentPanelType == this.panelType)
            {
                this.Finish();
            }
        }

        protected override void OnFinishStage()
        {
            // Unsubscribes so that later queue changes no longer reach a finished command.
            this.queue.PropertyChanged -= this.Queue_PropertyChanged;
            base.OnFinishStage();
        }
    }
}
