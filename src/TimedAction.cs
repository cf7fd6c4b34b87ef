/*
 * Runs a one-shot countdown whose length in seconds comes from a named game constant, setting
 * TimerReached and firing OnTimerComplete when it ends. Start looks the constant up and starts the
 * timer once the game mode's curtain has been raised, subscribing to that event if it has not.
 * Every start first stops any running countdown, which fires OnTimerStop and clears TimerReached.
 * If the component is inactive, the start is deferred to OnEnable through the startOnEnable flag.
 */
using UnityEngine;
using UnityEngine.Events;
using Turbine.ComponentModel;
using GameClient;

using System.Collections;

using GameShared;
using Turbine.Unity;
public class TimedAction : NotificationMonoBehaviour
{
	[Tooltip("Name of the Field in the Game Constants table that represents number of seconds before timer is triggered.")]
	[SerializeField]
	private string GameConstantForSeconds = string.Empty;

	[Tooltip("Action for when the timer has been reset.")]
	[SerializeField]
	protected UnityEvent OnTimerStop;

	[Tooltip("Action for when the timer has completed.")]
	[SerializeField]
	protected UnityEvent OnTimerComplete;

	protected float Duration
	{
		get
		{
			return this.gameConstant.Value;
		}
	}

	private Coroutine mainCoroutine;
	private GameConstant gameConstant;

	private bool timerReached = false;
	private bool startOnEnable = false;

	#region Properties
	public bool IsRunning
	{
		get
		{
			return mainCoroutine != null;
		}
	}

	public bool TimerReached
	{
		get
		{
			return this.timerReached;
		}
		set
		{
			this.SetProperty( ref this.timerReached, value, "TimerReached" );
		}
	}
	#endregion

	private ICommand resetCommand;
	public ICommand ResetCommand
	{
		get
		{
			if( this.resetCommand == null )
			{
				this.resetCommand = new RelayCommand( args => ResetTimer() );
			}
			return this.resetCommand;
		}

	}

	#region MonoBehavior callbacks
	protected virtual void Start()
	{
		DataID settingID = DataID.GetOrCreate( GameConstantForSeconds );
		GameConstantTable gameConstantTable = StaticDataProvider.Get<GameConstantTable>();
		// A missing constant logs an error and removes this component, so Duration, which reads
		// the constant, is not reached without it.
		if( !gameConstantTable.TryGet( settingID, out gameConstant ) )
		{
			Logger.Error( "Failed to Run Timed Action: Provided Const {0} not found in GameConstants Table.", GameConstantForSeconds );
			Destroy( this );
			return;
		}

		if( GameModeManager.Current.HasCurtainBeenRaised )
		{
			StartTimer();
		}
		else
		{
			GameModeManager.Current.OnCurtainRaised += StartTimer;
		}
	}

	private void OnEnable()
	{
		// A deferred start runs now; otherwise a stored coroutine handle means a countdown was in
		// progress, and it is restarted from the full duration.
		if( this.startOnEnable )
		{
			this.StartTimer();
		}
		else if( this.mainCoroutine != null )
		{
			this.ResetTimer();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// The game mode manager may already be gone during teardown, so the unsubscribe is
		// guarded.
		if (GameModeManager.Current != null)
		{
			GameModeManager.Current.OnCurtainRaised -= StartTimer;
		}
	}
	#endregion

	#region Public Methods
	public void StartTimer()
	{
		StopTimer();

		if( this.isActiveAndEnabled == true )
		{
			this.startOnEnable = false;
			this.mainCoroutine = base.StartCoroutine( Process() );
		}
		else
		{
			this.startOnEnable = true;
		}
	}

	public void StopTimer()
	{
		if( mainCoroutine != null )
		{
			base.StopCoroutine( mainCoroutine );
			mainCoroutine = null;
		}

		if( OnTimerStop != null )
		{
			OnTimerStop.Invoke();
		}
		
		this.TimerReached = false;
		this.startOnEnable = false;
	}

	public void ResetTimer()
	{
		this.StartTimer();
	}

	#endregion

	#region Private Methods
	private IEnumerator Process()
	{
		yield return new WaitForSeconds( this.Duration );

		// RunAction may start a new timer through its event, replacing mainCoroutine; the handle
		// is cleared only if it still refers to this run, so a restarted timer still reports
		// IsRunning.
		Coroutine current = this.mainCoroutine;
		RunAction();

		if( this.mainCoroutine == current )
		{
			this.mainCoroutine = null;
		}
	}

	protected virtual void RunAction()
	{
		this.TimerReached = true;

		if( OnTimerComplete != null )
		{
			OnTimerComplete.Invoke();
		}
	}
	#endregion
}
