/*
 * Entry that lasts while a TutorialService_V1 sequence runs. It finishes when OnCompleteTutorial
 * fires, and the heartbeat ends it if CurrentSequence is found null.
 */
using Turbine.Logging;
using System.Collections;
using Turbine.Unity;
using UnityEngine;
using GameClient.Tutorial;
using GameShared;

public class TutorialPriorityQueueEntry : ActionPriorityQueueEntry
{
    public TutorialPriorityQueueEntry()
    {
    }

    public override void Start()
    {
        TutorialService_V1.Current.OnCompleteTutorial += OnCompleteTutorial;
		base.Start();
    }

    void OnCompleteTutorial(DataID tutorial)
    {
        // The id of the completed tutorial is ignored; any completion ends the entry.
        Finish();
    }
	
    public override void Finish()
    {   
        TutorialService_V1.Current.OnCompleteTutorial -= OnCompleteTutorial;
        base.Finish();           
    }
	
	protected override bool Inactive()
	{
		return TutorialService_V1.Current.CurrentSequence == null;
	}
	
	protected override void LogInactiveDetected()
	{
		log.Error("Tutorial Priority Queue Entry found to be inactive.");
	}
}
