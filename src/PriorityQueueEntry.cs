/*
 * Abstract base for entries in a priority queue. Start launches a coroutine on MonoBehaviourHost
 * that checks Inactive once per second; when that returns true it logs through LogInactiveDetected
 * and calls Finish. Finish stops the coroutine and hands the entry to the OnFinished callback.
 * Subclasses add their own finish triggers and must call the base Start and Finish.
 */
using System;
using Turbine.Logging;
using System.Collections;
using Turbine.Unity;
using UnityEngine;
using Turbine;
using System.Collections.Generic;
using GameClient.Tutorial;
using GameShared;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using HealingServiceClient;
using GameClient;
using Turbine.ComponentModel;
using TroopServiceClient;
using Turbine.Threading.Tasks;

public abstract class PriorityQueueEntry
{	
	public enum ResyncActionType
	{
		None,
		Cancel,
		Requeue
	}
	protected PriorityQueueEntry() { }
	protected abstract bool Inactive();
	protected abstract void LogInactiveDetected();
	protected Turbine.Logging.ILogger log;

    public int Priority { get; set; }
    public Action<PriorityQueueEntry> OnFinished;
    public GameClient.eGameMode GameMode;
	
    IEnumerator coroutine;
	/// <summary>
	/// One WaitForSeconds instance is reused for every heartbeat wait.
	/// </summary>
	WaitForSeconds waitTime = new WaitForSeconds(1);

	/// What action, if any, should be taken when the Panel Priority Queue is being resynced.
	public virtual ResyncActionType ResyncAction { get { return ResyncActionType.None; } }
	
	public virtual bool IsValid ()
	{
		// eGameMode.invalid means the entry is valid in any mode; any other value must match the
		// current game mode.
		return (GameMode==eGameMode.invalid || GameMode == GameModeManager.Current.CurrentMode);
	}

    public virtual void Start()
    {
		// The logger is created here rather than in the constructor, so log stays null until Start
		// has run.
		log = LogManager.GetLogger<PriorityQueueEntry>();
		coroutine = Heartbeat();
		
        MonoBehaviourHost.Instance.StartCoroutine(coroutine);
    }
	
	IEnumerator Heartbeat()
	{
		while (true)
		{
			yield return waitTime;
			if (Inactive())
			{
				LogInactiveDetected();
				Finish();
				yield break;
			}
		}
	}
	
    public virtual void Finish()
    {
		// coroutine is null if Start never ran, so Finish can still notify OnFinished without
		// stopping anything.
		if (coroutine!=null)
		{
			MonoBehaviourHost.Instance.StopCoroutine(coroutine);
		}
        if (OnFinished != null)
        {
		
            OnFinished(this);            
        }        
    }
	
}
