using System;
using Turbine.Collections;
using UnityEngine;
using Turbine.Unity;
using Turbine;

namespace GameClient
{
    /// <summary>
    /// This script is in between the message cache model and the UI view, 
    /// for a single VIEW.  It is meant to handle communication between the 'model'
    /// and the view, so specific the the view must be touched.
    /// </summary>
    public class CombatMsgButtonView : NotificationMonoBehaviour
    {
        private ICombatMessage message;
        private string subject = String.Empty;
        private string previewText = String.Empty;

        public ICombatMessage Message
        {
            get { return this.message; }
            set
            {
                // Subscribes only when the value actually changes. A previous message is not
                // unsubscribed, and assigning null skips subscribing and clears the view.
                if (this.SetProperty(ref this.message, value))
                {
                    if (this.Message != null)
                        this.Message.MessageUpdated += Message_MessageUpdated;
                    this.Refresh();
                }
            }
        }

        void Message_MessageUpdated(object sender, EventArgs e)
        {
            this.Refresh();
        }
        public string Subject
        {
            get { return this.subject; }
            set
            {
                // Raises change notification under the name "Title", so bindings have to use that
                // name and not "Subject".
                if (this.SetProperty(ref this.subject, value, "Title"))
                {
                }
            }
        }
        public string PreviewText
        {
            get { return this.previewText; }
            set { this.SetProperty(ref this.previewText, value); }
        }

        private void Refresh()
        {
            if (this.Message == null)
            {
                this.Subject = String.Empty;
                this.PreviewText = String.Empty;
                return;
            }
            this.Subject = this.Message.Subject;
            this.PreviewText = this.Message.Preview;
        }
    }
}
