/*
 * Inactive is always false, so the heartbeat never ends this entry; only an explicit Finish call
 * does.
 */
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;

public class QuestResponsePriorityQueueEntry : FuncPriorityQueueEntry
{
    public  QuestResponsePriorityQueueEntry()
    {        
    }
	
	protected override bool Inactive()
	{
		return false;
	}
	
	protected override void LogInactiveDetected()
	{
	}
}
