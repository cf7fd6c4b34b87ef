/*
 * Bindable list-button view for a gather message: assigning Message copies its subject and preview
 * into Subject and PreviewText, and a null message clears both.
 */
using System;
using Turbine.Unity;
using GameClient;

public class GatherMessageButtonView : NotificationMonoBehaviour
{
    private GatherMessage message;
    private string subject = String.Empty;
    private string previewText = String.Empty;

    /// <summary>
    /// The texts are read only when a different message is assigned; this view does not subscribe
    /// to the message's updates.
    /// </summary>
    public GatherMessage Message
    {
        get { return this.message; }
        set
        {
            if (this.SetProperty(ref this.message, value))
            {
                this.Refresh();
            }
        }
    }

    public string Subject
    {
        get { return this.subject; }
        // Passes "Title" to SetProperty, unlike the other setters here.
        set { this.SetProperty(ref this.subject, value, "Title"); }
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
