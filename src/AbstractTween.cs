/*
 * Animates one property of its GameObject through a Tween that is created on first use. Subclasses
 * record a start value in Awake and apply the tween's Value in UpdateValue. GenerateTween hooks
 * UpdateValue to each tween frame and TransitionComplete to the tween's completion. Play,
 * PlayReverse, the two commands and the panel transition methods all forward to the same
 * RunningTween. When PanelWaitsOnTransition is set, the component registers with a parent
 * PanelTweener in Awake and unregisters in OnDestroy.
 */
using UnityEngine;
using Turbine.ComponentModel;
using GameClient;

public abstract class AbstractTween:MonoBehaviour, IPanelTransition {

	public AnimationCurve TweenCurve 	= new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	public float Duration 				= 1f;
	public bool PlayOnEnable 			= true;
	public Tween.LoopType LoopingType;
	public bool Reverse;
	public float Delay;


	private Tween runningTween;
	public Tween RunningTween{
		// The tween copies the inspector fields once, on creation, so editing Duration, Delay or
		// the curve afterwards does not reach it.
		get { return runningTween ?? (runningTween = GenerateTween()); }
	}

	public bool PanelWaitsOnTransition;


	protected abstract void UpdateValue();
	
	
	protected Turbine.Threading.Deferrable.Deferred deferred;
	protected virtual void Awake()
	{
		if (PanelWaitsOnTransition)
		{
			panelTweener = GetComponentInParent<PanelTweener>();
			if (panelTweener != null)
			{
				panelTweener.RegisterTween(this);
			}

		}
	}


	public bool AlwaysAnimate {
		get {return true;}
	}

	private PanelTweener panelTweener;
	private Tween GenerateTween()
	{
		Tween tween = new Tween(this)
		{
			TweenCurve = TweenCurve,
			Duration = Duration,
			LoopingType = LoopingType,
			Reverse = Reverse,
			Delay = Delay
		};

		tween.OnUpdateValue += UpdateValue;
		tween.OnComplete += TransitionComplete;
		return tween;
	}

	private ICommand playCommand;
	public ICommand PlayCommand {
		get {
			if (playCommand == null)
			{
				playCommand = new RelayCommand (arg => {
					Play();
				});
			}
		
			return playCommand;
		}
	}

	private ICommand playReverseCommand;
	public ICommand PlayReverseCommand {
		get {
			if (playReverseCommand == null)
			{
				playReverseCommand = new RelayCommand (arg => {
					PlayReverse();
				});
			}
		
			return playReverseCommand;
		}
	}

	public bool IsPaused
	{
		get { return RunningTween.IsPaused; }
	}

	public bool IsPlaying
	{
		get { return RunningTween.IsPlaying; }
	}

	public System.Action OnComplete
	{
		// The getter returns the tween's whole completion delegate and the setter replaces it, and
		// GenerateTween starts that delegate with TransitionComplete.
		get { return RunningTween.OnComplete; }
		set { RunningTween.OnComplete = value; }
	}

	public System.Action OnPlay
	{
		get { return RunningTween.OnPlay; }
		set { RunningTween.OnPlay = value; }
	}

	public float Value{
		get{ return RunningTween.Value; }
	}

	private void OnDestroy()
	{
		if (PanelWaitsOnTransition)
		{
			if (panelTweener != null)
			{
				panelTweener.UnRegisterTween(this);
				panelTweener = null;
			}
		}

	}

	void OnEnable()
	{
		if ( PlayOnEnable ) {
			Play();
		}
	}
	
	void OnDisable()
	{
		if( RunningTween != null ) {
			// Disabling jumps to the end value and fires completion, so a pending show or hide
			// promise resolves.
			ForceComplete();
		}
	}

	public void SetOffset(float newOffset)
	{
		RunningTween.SetOffset(newOffset);
	}

	public Turbine.Threading.Deferrable.IPromise TransitionShow()
	{
		// Play runs before the new Deferred is made, so if it completes a run already in progress,
		// that completion resolves the previous deferred and not this one.
		Play();
		deferred = new Turbine.Threading.Deferrable.Deferred();
		return deferred.Promise;
	}

	public Turbine.Threading.Deferrable.IPromise TransitionHide()
	{
		PlayReverse();
		deferred = new Turbine.Threading.Deferrable.Deferred();
		return deferred.Promise;
	}

	public void Play()
	{
		RunningTween.Play();
	}

	public void PlayReverse()
	{
		RunningTween.PlayReverse();
	}

	public void ForceComplete()
	{
		RunningTween.ForceComplete();
	}

	private void TransitionComplete()
	{
		if(deferred != null)
		{
			deferred.Succeed();
			// The deferred is cleared so that a later completion, such as from a looping pass,
			// cannot succeed it a second time.
			deferred = null;
		}
	}
}
