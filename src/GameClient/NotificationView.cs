/*
 * Shows one notification model and closes it after the model's Duration in seconds. Initialize
 * assigns the model, and DidShow starts a timer coroutine that closes the notification queue's
 * current panel.
 */
using System;
using System.Collections;
using GameShared;
using Turbine;
using UnityEngine;

namespace GameClient
{
    public class NotificationView : PanelView, IInitializable
    {
        // The location where the kingdom power changed callout will appear on screen
        [SerializeField]
        private Transform powerLocation;
        public Transform PowerLocation
        {
            get { return powerLocation; }
        }

        public override void DidShow()
        {
            base.DidShow();

            StartCoroutine(CloseNotification());
        }

        private NotificationModel model;
        public NotificationModel Model
        {
            get { return model; }
            // OnDisplayed runs after SetProperty, so the view already exposes the new model when
            // the model is told it is displayed.
            set { SetProperty(ref model, value, "Model", (Action)null); Model.OnDisplayed(this); }
        }

        private IEnumerator CloseNotification()
        {
            yield return new WaitForSeconds(Model.Duration);
            // Closes whatever panel the notification queue is showing, which lets its RunQueue
            // loop move on.
            ServiceProvider.Current.GetRequiredService<PanelViewService>().NotificationQueue.ClosePanel();
        }


        public void Initialize(object arg, object panelType)
        {
            // The cast throws InvalidCastException if the argument is not a NotificationModel.
            Model = (NotificationModel)arg;
        }
    }
}
