/*
 * Queue entry that stays running while a notification panel is shown. After its action runs, it
 * listens to the notification queue and finishes once the current panel type becomes Empty. It
 * removes its listener whenever it finishes, including when the action throws.
 */
using GameClient;
using System.ComponentModel;
using UnityEngine;

public class NotificationPriorityQueueEntry : ActionPriorityQueueEntry
{
    public NotificationPriorityQueueEntry()
    {
    }

    public override void Start()
    {
        PanelViewService.Current.NotificationQueue.PropertyChanged += NotificationQueue_PropertyChanged;
        base.Start();
    }

    private void NotificationQueue_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "CurrentPanelType")
        {
            if (PanelViewService.Current.NotificationQueue.CurrentPanelType == PanelType.Empty)
            {
                this.Finish();
            }
        }
    }

    public override void Finish()
    {
        PanelViewService.Current.NotificationQueue.PropertyChanged -= NotificationQueue_PropertyChanged;

		base.Finish ();
    }

    /// <summary>
    /// Returns true when the notification queue's current panel is Empty.
    /// </summary>
    protected override bool Inactive ()
    {
        return (PanelViewService.Current.NotificationQueue.CurrentPanelType == PanelType.Empty);
    }

    protected override void LogInactiveDetected ()
    {
        this.log.Error ("Notification Priority Queue Entry found to be inactive.");
    }
}
