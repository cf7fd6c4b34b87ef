/*
 * Drives a normalized animation value on a host MonoBehaviour's coroutine. The value goes through
 * TweenCurve over Duration seconds, with optional delay, pause and phase offset. Play and
 * PlayReverse first complete any run in progress, then choose the start and end values and start
 * PlayRoutine. Each frame sets Value, which fires OnUpdateValue. At the end of a pass, Once
 * completes, PingPong swaps the endpoints and Loop restarts. TransitionComplete stops the
 * coroutine, snaps Value to the end value and fires OnComplete, but only while a run is active.
 */
using System.Collections;
using UnityEngine;
using System;

[Serializable]
public class Tween 
{

	public AnimationCurve						TweenCurve	= new AnimationCurve( new Keyframe( 0, 0), new Keyframe( 1, 1));
	public float								Duration	= 1f;
	public LoopType								LoopingType;
	public bool									Reverse;

	private float								delay;
	public WaitForSeconds						Wait;
	protected float								value;
	private Coroutine							runningCoroutine;

	public Action								OnPlay;
	public Action								OnComplete;
	public Action								OnUpdateValue;

	private MonoBehaviour						host;

	public Tween(MonoBehaviour host)
	{
		this.host 	= host;
	}

	public float Delay
	{
		get { return delay; }
		set
		{
			// A zero delay clears Wait and resets the delay field.
			if (value == 0)
			{
				delay = 0;
				Wait = null;
			}
			else if (value != Delay)
			{
				delay = value;
				Wait = new WaitForSeconds(value);
			}
		}
	}

	public float Value
	{
		get { return value; }
		set
		{
			this.value = value;
			
			if (OnUpdateValue != null)
			{
				OnUpdateValue();
			}
		}
	}

	protected float				startValue;
	protected float				completeValue;

	public bool IsPaused
	{
		get;
		set;
	}

	public bool IsPlaying
	{
		get;
		private set;
	}

	protected float				offset;
	public void SetOffset( float newOffset )
	{
		offset = newOffset;
	}

	public void Play()
	{
		TransitionComplete();

		// StartCoroutine needs an active GameObject; on an inactive host nothing starts and Value
		// stays unchanged.
		if (host.gameObject.activeInHierarchy)
		{
			SetFromAndToValues(Reverse);
			runningCoroutine = host.StartCoroutine(PlayRoutine());
		}
	}

	public void PlayReverse()
	{
		TransitionComplete();

		if (host.gameObject.activeInHierarchy)
		{
			SetFromAndToValues(!Reverse);
			runningCoroutine = host.StartCoroutine(PlayRoutine());
		}
	}

	public void Stop()
	{
		if (runningCoroutine == null)
		{
			return;
		}

		host.StopCoroutine(runningCoroutine);
		runningCoroutine = null;
		IsPlaying = false;
	}

	private void SetFromAndToValues(bool reverse)
	{
		startValue = reverse ? 1 : 0;
		completeValue = reverse ? 0 : 1;
	}

	private IEnumerator PlayRoutine()
	{
		IsPlaying = true;

		if( OnPlay != null ) {
			OnPlay();
		}
		
		Value = startValue;
		if (Wait != null)
		{
			yield return Wait;
		}

		float time_increment = 0f;
		float rate = 1f/Duration;
		while( time_increment < 1 )
		{
			if( IsPaused ) {
				yield return null;
			}else{
				// offset shifts the phase: with offset 0.25, a forward pass starts a quarter of
				// the way in, wraps at 1 and ends near 0.25.
				Value = TweenCurve.Evaluate( Mathf.Lerp( startValue, completeValue, Mathf.Repeat( offset+time_increment, 1 ) ) );
				// Paused frames skip this step, so time does not advance while paused.
				time_increment += Time.deltaTime * rate;
				yield return null;
			}
		}
		// The loop stops just short of the end value; only the Once path, through
		// TransitionComplete, snaps exactly to completeValue.
		HandleLoopingType();
	}

	private void HandleLoopingType()
	{
		switch(LoopingType)
		{
			case LoopType.PingPong:
				PingPong();
				break;
			case LoopType.Loop:
				Loop();
				break;
			default:
				TransitionComplete();
				break;
		}
	}

	private void PingPong()
	{
		float oldStartValue = startValue;
		startValue = completeValue;
		completeValue = oldStartValue;
		runningCoroutine = host.StartCoroutine(PlayRoutine());
	}

	private void Loop()
	{
		Value = startValue;
		runningCoroutine = host.StartCoroutine(PlayRoutine());
	}

	public void ForceComplete()
	{
		TransitionComplete();
	}

	private void TransitionComplete()
	{
		if (runningCoroutine == null)
		{
			return;
		}
		
		// Stop clears runningCoroutine, so a re-entrant call from OnUpdateValue or OnComplete
		// returns early.
		Stop();
		
		Value = completeValue;
		
		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	public enum LoopType
	{
		Once,
		PingPong,
		Loop
	}
}
