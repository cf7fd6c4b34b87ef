/*
 * Queue entry that stays active while a feedback panel is on screen and finishes once the feedback
 * stack's CurrentPanelType becomes Empty. It is valid only when both the panel view stack and the
 * panel view queue are empty and the base game-mode check passes. The base heartbeat also ends the
 * entry if the feedback stack is found empty during a poll, which covers a missed property-change
 * event.
 */
using Turbine.Logging;
using System.Collections;
using System.ComponentModel;
using Turbine.Unity;
using UnityEngine;
using GameClient;

public class PanelPriorityQueueEntry : ActionPriorityQueueEntry
{
    public PanelPriorityQueueEntry()
    {
        Log = LogManager.Current.GetLogger<PanelPriorityQueueEntry>();
    }

    public override void Start()
    {
        Log.Trace("PanelPriorityQueueEntry - Starting");
        base.Start();
        
        // The handler is attached after base.Start, and Finish detaches it before calling
        // base.Finish, so OnFinished never fires while the subscription is still live.
        PanelViewService.Current.FeedbackStack.PropertyChanged += OnFeedbackChanged;
        Log.Trace("PanelPriorityQueueEntry - FeedbackStack current panel type is {0}", PanelViewService.Current.FeedbackStack.CurrentPanelType);
    }

    void OnFeedbackChanged (object sender, PropertyChangedEventArgs e)        
    {            
        // Only a change of CurrentPanelType to Empty ends the entry; other property changes are
        // ignored.
        if (e.PropertyName == "CurrentPanelType" &&
			PanelViewService.Current.FeedbackStack.CurrentPanelType == PanelType.Empty)
        {
            Finish();            
        }
    }

    public override void Finish()
    {   
        PanelViewService.Current.FeedbackStack.PropertyChanged -= OnFeedbackChanged;
        Log.Trace("PanelPriorityQueueEntry - Finishing");
        base.Finish();           
    }

    public override bool IsValid()
    {                
		if (PanelViewService.Current.PanelViewStack.CurrentPanelType!=PanelType.Empty)
		{
			Log.Trace("PanelPriorityQueueEntry - Not valid due to panel stack not being empty");
			return false;
		}
		if (PanelViewService.Current.PanelViewQueue.CurrentPanelType!=PanelType.Empty)
		{
			Log.Trace("PanelPriorityQueueEntry - Not valid due to panel queue not being empty");
			return false;
		}
		return base.IsValid();
    }
	
	protected override bool Inactive()
	{
		return PanelViewService.Current.FeedbackStack.CurrentPanelType == PanelType.Empty;
	}
	
	protected override void LogInactiveDetected()
	{
		log.Error("Panel Priority Queue Entry found to be inactive.");
	}
}
