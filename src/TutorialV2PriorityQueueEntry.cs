/*
 * Entry that lasts while TutorialService reports a tutorial in progress. It finishes when
 * OnOperationsEnd fires, at Start if nothing is in progress, or by heartbeat once IsInProgress
 * turns false.
 */
using Turbine.Logging;
using System.Collections;
using Turbine.Unity;
using GameShared;
using Turbine;
using UnityEngine;
using System.Collections.Generic;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using HealingServiceClient;
using GameClient;

public class TutorialV2PriorityQueueEntry : ActionPriorityQueueEntry
{
	private TutorialService tutorialService;
    public TutorialV2PriorityQueueEntry()
    {
    }

    public override void Start()
    {
		base.Start();

		// The service must be resolved before Finish can run, because Finish dereferences it to
		// unsubscribe.
		tutorialService = ServiceProvider.Current.GetRequiredService<TutorialService>();
		if (!tutorialService.IsInProgress())
		{
			// Finishing here also removes an OnOperationsEnd handler that was never added, which
			// C# treats as a no-op.
			Finish();
			return;
		}
		tutorialService.OnOperationsEnd += Finish;
    }

    public override void Finish()
    {   
        tutorialService.OnOperationsEnd -= Finish;
        base.Finish();           
    }
	
	protected override bool Inactive()
	{
		return !tutorialService.IsInProgress();
	}
	
	protected override void LogInactiveDetected()
	{
		log.Error("Tutorial Priority Queue Entry found to be inactive.");
	}
}
