/*
 * Base lifecycle for a tutorial stage. Initialize copies the DID and exit delay from data.
 * StartStage enters the stage and, with autoAdvance set, completes it at once. Exit runs
 * OnExitStage and then the callback, after the delay if it is positive. The delay coroutine runs
 * on FTUEManager because this class is not a MonoBehaviour.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using GameClient;
using GameShared;
using Turbine.Unity;

public abstract class FTUEStageBase
{
	public DataID DID;
	private float delay = 0;
	protected bool autoAdvance = true;

	public virtual void Initialize( FTUEStage stage )
	{
		DID = stage.DID;
		delay = stage.Delay;
	}

	protected abstract void OnEnterStage();
	public void StartStage()
	{
		OnEnterStage();
		if ( this.autoAdvance ) FTUEManager.Current.CompleteStage( this.DID );
	}

	public void Exit( UnityAction method )
	{
		OnExitStage();
		if ( this.delay > 0 )
		{
			FTUEManager.Current.StartCoroutine( DelayStage( method ) );
		}
		else
		{
			method();
		}
	}

	IEnumerator DelayStage( UnityAction method )
	{
		yield return new WaitForSeconds( this.delay );
		method();
	}

	/// <summary>
	/// Only calls the hook; it neither exits nor advances.
	/// </summary>
	public void Skip()
	{
		OnSkipStage();
	}
	
	protected virtual void OnExitStage()
	{

	}

	protected virtual void OnSkipStage()
	{

	}
}
