/*
 * Coordinates client resyncs. Pause and unpause events, game-mode transitions and explicit
 * requests all lead to RequestResync, which either starts a run at once or queues the request
 * until the game mode allows one. A run gathers the registered and service-provided resyncables
 * and starts each one's Resync. It completes when all their promises finish, or early from a
 * timeout coroutine once no critical resyncable is still pending. Status escalates from None to
 * Busy, Blocking and Critical as OutOfSync requests repeat or critical work stalls. In Critical
 * status new requests are ignored. A completed run drains the queue, and a failed run disconnects
 * the game.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Turbine;
using Turbine.Logging;
using Turbine.Game;
using GameShared;
using GameClient;
using Turbine.Unity;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

public class ResyncService
{
	public class ResyncEvent : UnityEvent<ResyncRequest> { }
	public class ResyncStatusEvent : UnityEvent<ResyncStatus> { }

	private ResyncStatus status = ResyncStatus.None;
	/// <summary>
	/// Status is compared with &lt; and &gt;=, so the code relies on the declaration order None
	/// &lt; Busy &lt; Blocking &lt; Critical.
	/// </summary>
	public enum ResyncStatus
	{
		None,		//No resync required
		Busy,		//A resync is in progress
		Blocking,	//Resync is stuck or repeating, client is blocked
		Critical,	//Resync keeps failing, further requests are ignored
	}

	public ResyncStatus Status
	{
		get { return status; }
		private set
		{
			// Listeners are notified only when the value really changes, so assigning the same
			// status twice raises nothing.
			if(status != value )
			{
				status = value;
				OnResyncStatusChanged.Invoke( status );
			}
		}
	}

	public static float minimumSecondsPausedForResync = 1.0f; // only resync if paused at least this duration
	public static float maximumSecondsPausedBeforeForceBootstrap = 3600f; // if not paused for this duration, we'll bootstrap for a full resync

	/// <summary>
	/// These seconds serve two purposes: they are the window in which repeated OutOfSync resyncs
	/// count toward escalation, and they are the timeout coroutine's polling interval.
	/// </summary>
	public const float CRITICAL_TIMEOUT = 10f;
	IUnityTaskScheduler TaskScheduler { get; set; }
	protected ILogger Log { get; private set; }
	private Deferred currentResyncDeferred = null;
	protected ResyncRequest currentRequest = null;

	private List<IResyncable> resyncList = new List<IResyncable>();
	private Dictionary<IResyncable, ResyncableInfo> resyncables = new Dictionary<IResyncable, ResyncableInfo>();
	private Queue<ResyncRequest> requestQueue = new Queue<ResyncRequest>();

	protected int repeatOutOfSyncCount = 0;
	protected DateTime lastOutOfSync = DateTime.MinValue;

	public ResyncService(ILogManager logManager, IUnityTaskScheduler taskScheduler, DateTimeService dateTimeService)
	{
		TaskScheduler = taskScheduler;
		TaskScheduler.Paused += OnPause;
		TaskScheduler.Unpaused += OnUnpaused;
		GameModeManager.Current.GameModeTransitionComplete += OnGameModeTransitionComplete;
		Log = logManager.GetLogger<ResyncService>();
		// The pause time is seeded at construction, so an unpause with no prior pause measures
		// from when the service was created.
		pausedTime = dateTimeService.UtcNow;

		OnResyncRequest.AddListener( OnResyncRequestAnalytics );
		OnResyncComplete.AddListener( OnResyncCompleteAnalytics );
	}

	public static ResyncService Current { get { return ServiceProvider.Current.GetRequiredService<ResyncService>(); } }
	public DateTime MostRecentPauseTime { get { return pausedTime; } }

	public bool IsResyncPending { get { return currentResyncDeferred != null && currentResyncDeferred.Promise.IsPending; } }

	private void OnGameModeTransitionComplete( System.Object sender, EventArgs e )
	{
		if( !IsResyncPending )
		{
			DequeueRequest();
		}
	}

	private DateTime pausedTime = DateTime.MinValue;

	private void OnPause(System.Object sender, EventArgs e)
	{
		// The trace prints the previous pause time, because the field is only updated on the next
		// line.
		Log.Trace( "Paused {0}", pausedTime );
		pausedTime = DateTimeService.Current.UtcNow;
	}

	private void OnUnpaused(System.Object sender, EventArgs e)
	{
		// Without a network, the pause time is left untouched, so the next unpause still measures
		// from the original pause.
		if (!NetworkAvailabilityMonitor.Current.CheckNetworkAvailability())
		{
			Log.Trace("Can't resync now. Not connected to the internet. Connect and then try again.");
			return;
		}

		var resumeTime = DateTimeService.Current.UtcNow;
		var pausedDuration = resumeTime - pausedTime;
		// The timestamp is reset here so a later unpause does not count this interval again.
		pausedTime = resumeTime;

		Log.Trace("Unpause {0} Total Duration {1} {2}", resumeTime, pausedDuration.TotalSeconds, e.GetType());
		if (GameModeManager.Current.CurrentMode == eGameMode.FTUE)
		{
			// no resync if in the FTUE experience. We don't have data for this user yet.
			return;
		}

		// if we've been paused longer than the set threshold, force a complete bootstrap
		if(pausedDuration.TotalSeconds > maximumSecondsPausedBeforeForceBootstrap)
		{
			Log.Trace("Resync Paused for longer than maximum. Forcing bootstrap.");

			SceneManager.LoadScene("PreBootstrap");
			return;
		}

		// don't resync if the client wasn't paused for a specified, minimal amount of time
		if( pausedDuration.TotalSeconds < minimumSecondsPausedForResync )
		{
			Log.Trace( "Resync is not required. Total paused time ( {0} ), under threshold of {1}", pausedDuration.TotalSeconds, minimumSecondsPausedForResync );
			return;
		}

		RequestResync( this, ResyncReason.Unpause );
	}

	public void Add(IResyncable resyncable)
	{
		resyncList.Add(resyncable);
		resyncables.Add(resyncable, new ResyncableInfo(resyncable));
	}

	public void Remove(IResyncable resyncable)
	{
		resyncList.Remove(resyncable);
		resyncables.Remove(resyncable);
	}

	/// <summary>
	/// The reason is never consulted. Only the City, CombatMap and Kingdom modes allow an immediate
	/// resync, and every other mode sends the request to the queue.
	/// </summary>
	private bool ShouldResyncNow(ResyncReason reason)
	{
		switch( GameModeManager.Current.CurrentMode )
		{
			case eGameMode.City:
				return true;
			case eGameMode.CombatMap:
				return true;
			case eGameMode.Kingdom:
				return true;
			default:
				return false;
		}
	}
	
	public bool InProgress { get { return currentResyncDeferred != null && currentResyncDeferred.Promise.IsPending; } }

	public void RequestResync(object requester, ResyncReason reason)
	{
		RequestResync(new ResyncRequest(requester, null, reason, Status));
	}

	public void RequestResync(IGameError error, ResyncReason reason)
	{
		RequestResync( new ResyncRequest( null, error, reason, Status ) );
	}

	public void RequestResync(ResyncRequest request)
	{
		Log.Trace("Resync Requested {0}", request);
		// The request's status is overwritten with the service's current status before listeners
		// and analytics see it.
		request.status = Status;

		OnResyncRequest.Invoke(request);

		// In Critical status the request is still reported to listeners, but it is then dropped
		// without being started or queued.
		if( Status == ResyncStatus.Critical )
		{
			return;
		}

		if (!ShouldResyncNow(request.reason))
		{
			EnqueueRequest(request);
		}
		else
		{
			StartOrEnqueueRequest(request);
		}
	}

	/// <summary>
	/// A second OutOfSync request that arrives while an OutOfSync run is active is not queued. It
	/// raises status to at least Blocking and is then dropped.
	/// </summary>
	private void StartOrEnqueueRequest(ResyncRequest request)
	{
		if (!IsResyncPending)
		{
			StartResyncAll(request);
		}
		else if (request.reason == ResyncReason.OutOfSync && currentRequest.reason == ResyncReason.OutOfSync)
		{
			//RequestResync has been called a second time while the first request is still in progress. Lock up the client
			if(status < ResyncStatus.Blocking)
				Status = ResyncStatus.Blocking;
		}
		else
		{
			Log.Trace("Resync in progress Request Enqueued.");
			EnqueueRequest(request);
		}
	}

	private List<ResyncableInfo> GetResyncableList()
	{
		List<ResyncableInfo> infoList = new List<ResyncableInfo>();
		// Explicitly added resyncables come first, followed by those the service provider
		// supplies.
		for(int i = 0; i < resyncList.Count; ++i)
		{
			infoList.Add(GetResyncableInfo(resyncList[i]));
		}

		var extraResyncables = ServiceProvider.Current.GetServices<IResyncable>();
		foreach(var r in extraResyncables)
		{
			infoList.Add(GetResyncableInfo(r));
		}

		return infoList;
	}

	private ResyncableInfo GetResyncableInfo(IResyncable resyncable)
	{
		ResyncableInfo rInfo = null;
		// Provider-supplied resyncables get a ResyncableInfo the first time they are seen, and
		// later runs reuse that same tracking object.
		if(!resyncables.TryGetValue(resyncable, out rInfo))
		{
			rInfo = new ResyncableInfo(resyncable);
			resyncables.Add(resyncable, rInfo);
		}
		return rInfo;
	}

	/// <summary>
	/// An OutOfSync request that arrives within CRITICAL_TIMEOUT seconds of the last successful
	/// OutOfSync run increments the count; any later request resets it to zero. For example, after
	/// a completion at t=0, a request at t=4 gives count 1 and Blocking. Another completion at t=6
	/// followed by a request at t=9 gives count 2 and Critical. A request 12 seconds after the last
	/// completion resets the count to 0 and leaves status at Busy.
	/// </summary>
	private void UpdateStatus(ResyncRequest request)
	{
		if(status < ResyncStatus.Busy)
			Status = ResyncStatus.Busy;

		request.status = Status;

		if(request.reason != ResyncReason.OutOfSync)
		{
			return; // only OutOfSync is relevant below
		}

		if( (DateTimeService.Current.UtcNow - lastOutOfSync).TotalSeconds < CRITICAL_TIMEOUT)
		{
			++repeatOutOfSyncCount;
		}
		else
		{
			repeatOutOfSyncCount = 0;
		}
		Log.Info("Critical Sync Count {0}", repeatOutOfSyncCount); //Count the number of resyncs which happen in a short span.

		if( repeatOutOfSyncCount == 1 )
		{
			Status = ResyncStatus.Blocking;
		}
		else if( repeatOutOfSyncCount >= 2 )
		{
			Status = ResyncStatus.Critical;
		}
	}

	private void StartResyncAll(ResyncRequest resyncRequest)
	{
		Log.Trace("Beginning Resync {0}", resyncRequest);
		if(status < ResyncStatus.Busy)
			Status = ResyncStatus.Busy;

		resyncRequest.status = Status;

		UpdateStatus(resyncRequest);

		AnalyticEventUtils.SendResyncStart(resyncRequest);

		// A request escalated to Critical here has already been reported to analytics as started,
		// but it runs no resyncables and fires no OnResyncStart.
		if(Status == ResyncStatus.Critical)
			return;

		OnResyncStart.Invoke(resyncRequest);

		var resyncList = GetResyncableList();
		// currentRequest is set before the run begins because ResyncCompleted and ResyncFailed
		// read it when the promise settles.
		currentRequest = resyncRequest;

		try
		{
			// If a critical resyncable throws synchronously, execution lands in the catch below,
			// which sets Critical status without running either callback.
			currentResyncDeferred = ResyncListDeferred(resyncList, resyncRequest.reason);
			currentResyncDeferred.Promise.Then(TaskScheduler, () =>
				{
					ResyncCompleted();
				}).Catch(TaskScheduler, (exception) =>
													{
														ResyncFailed(exception);
													});
		}
		catch(Exception e)
		{
			Log.Error("StartResyncAll caught exception {0}", e);
			Status = ResyncStatus.Critical;
			return;
		}

		// The coroutine needs a MonoBehaviour host because this class is not one. The lambda reads
		// currentResyncDeferred when the queued task runs, not when it is queued.
		TaskScheduler.QueueTask(() =>
			{
				MonoBehaviourHost.Instance.StartCoroutine(ResyncTimeout(currentResyncDeferred, resyncList));
			});
	}

	private void ResyncCompleted()
	{
		Log.Trace("Resync Complete.");
		currentRequest.success = true;
		// Only successful OutOfSync runs move lastOutOfSync, and the escalation window in
		// UpdateStatus is measured from it.
		if(currentRequest.reason == ResyncReason.OutOfSync)
		{
			lastOutOfSync = DateTimeService.Current.UtcNow;
		}
		currentRequest.status = Status;
		OnResyncComplete.Invoke(currentRequest);
		currentRequest = null;

		// Status returns to None only when nothing is queued. Otherwise DequeueRequest may start
		// the next run, or it leaves status unchanged if the current mode does not allow a run.
		if ( requestQueue.Count == 0 )
			Status = ResyncStatus.None;
		else
			DequeueRequest();
	}

	/// <summary>
	/// Failure resets neither the status nor the queue. Instead, the game is disconnected with the
	/// exception attached.
	/// </summary>
	private void ResyncFailed(Exception exception)
	{
		Log.Error("Resync Failed. Client will now disconnect.\n{0}", exception);
		currentRequest.success = false;
		OnResyncComplete.Invoke(currentRequest);
		currentRequest = null;
		RoninGame baseGame = GameBase.Instance as RoninGame;
		baseGame.Disconnect( "Resync Failed", true, exception );
	}

	private int CountQueueReason(ResyncReason reason)
	{
		int count = 0;
		foreach(var request in requestQueue)
		{
			if(request.reason == reason)
			{
				++count;
			}
		}
		return count;
	}

	private void EnqueueRequest(ResyncRequest request)
	{
		requestQueue.Enqueue(request);
	}

	/// <summary>
	/// Only the oldest request is run, and every request queued behind it is discarded, so several
	/// queued requests collapse into one resync. If the oldest request still cannot run in the
	/// current mode, nothing is removed.
	/// </summary>
	private void DequeueRequest()
	{
		if(requestQueue.Count <= 0)
		{
			return;
		}

		Log.Info("Queue contains {0} pending Resync requests", requestQueue.Count);

		var request = requestQueue.Peek();
		if(!ShouldResyncNow(request.reason))
		{
			return;
		}

		Log.Info("Dequeued oldest pending request and clearing remaining requests");
		requestQueue.Clear();
		StartResyncAll(request);
	}

	/// <summary>
	/// Every CRITICAL_TIMEOUT seconds the coroutine checks the run and stops once it is complete.
	/// If a critical resyncable is still pending, status rises one step (to Blocking from below it,
	/// otherwise to Critical) and polling continues. If none is pending, the run is forced to
	/// succeed even if non-critical resyncables are unfinished. For example, a stuck critical
	/// resyncable gives Blocking at 10 s and Critical at 20 s.
	/// </summary>
	private IEnumerator ResyncTimeout( Deferred deferred, List<ResyncableInfo> resyncList )
	{
		float waitTime = CRITICAL_TIMEOUT;
		bool criticalResyncPending = false;
		do
		{
			yield return new WaitForSeconds( waitTime );
			if( deferred.Promise.IsCompleted )
				yield break;

			criticalResyncPending = false;
			for( int i = 0; i < resyncList.Count; ++i )
			{
				if( resyncList[i].IsPending && resyncList[i].resyncable.ResyncImportance == ResyncImportanceType.Critical )
				{
					criticalResyncPending = true;
					Log.Warn( "Resync Pending on {0} importance {1}", resyncList[i].resyncable.GetType(), resyncList[i].resyncable.ResyncImportance );
				}
			}

			if( criticalResyncPending )
			{
				if(status < ResyncStatus.Blocking)
					Status = ResyncStatus.Blocking;
				else if (status < ResyncStatus.Critical)
					Status = ResyncStatus.Critical;
			}
			else if (Status != ResyncStatus.Critical )
			{
				// This branch is reached only when status is not Critical. If status is already
				// Critical and no critical work remains, the promise is left as it is and polling
				// ends.
				Log.Info( "No critical Resync pending. Completing Resync promise now." );
				deferred.Succeed();
			}
		} while( criticalResyncPending );
	}

	private Deferred ResyncListDeferred(List<ResyncableInfo> list, ResyncReason reason)
	{
		var currentDeferred = new Deferred();

		var promiseList = new List<IPromise>();
		for(int i = 0; i < list.Count; ++i)
		{
			try
			{
				promiseList.Add(list[i].StartResyncDeferred(reason, Log));
			}
			catch(Exception e)
			{
				Log.Error( "{0}", e );
				// A non-critical resyncable that throws while starting is logged and left out of
				// the wait. A critical one rethrows, which aborts the whole run.
				if( list[i].resyncable.ResyncImportance == ResyncImportanceType.Critical )
					throw e;
			}
		}
		Deferred.WhenAll(promiseList).Then(() =>
			{
				// These IsPending checks cover the case where the timeout coroutine has already
				// succeeded this deferred. A failure that arrives afterwards is only logged.
				if( currentDeferred.Promise.IsPending )
					currentDeferred.Succeed();
			} ).Catch( (exception) =>
				{
					if( currentDeferred.Promise.IsPending )
						currentDeferred.Fail( exception );
					else
						Log.Error( "Failed on already completed resync. {0}", exception );
				} );

		return currentDeferred;
	}

	private void OnResyncCompleteAnalytics( ResyncRequest request )
	{
		AnalyticEventUtils.SendResyncEnd( request );
	}

	private void OnResyncRequestAnalytics( ResyncRequest request )
	{
		AnalyticEventUtils.SendResyncRequest( request );
	}

	public class ResyncRequest
	{
		public object source;
		public IGameError error;
		public ResyncReason reason;
		public ResyncStatus status;
		public Guid id;
		public bool success;

		public ResyncRequest (object source, IGameError error, ResyncReason reason, ResyncStatus status)
		{
			this.source = source;
			this.error = error;
			this.reason = reason;
			this.status = status;
			id = Guid.NewGuid();
		}

		public override string ToString()
		{
			return string.Format("ResyncRequest Reason: {0} Source: {1} Error: {2} Id: {3}",
				reason, source, error != null ? error.StatusCode : null, id);
		}
	}

	private ResyncEvent onResyncRequest = new ResyncEvent();
	private ResyncEvent onResyncStart = new ResyncEvent();
	private ResyncEvent onResyncComplete = new ResyncEvent();
	private ResyncStatusEvent onResyncStatusChanged = new ResyncStatusEvent();

	public ResyncEvent OnResyncRequest { get { return onResyncRequest; } }
	public ResyncEvent OnResyncStart { get { return onResyncStart; } }
	public ResyncEvent OnResyncComplete { get { return onResyncComplete; } }
	public ResyncStatusEvent OnResyncStatusChanged { get { return onResyncStatusChanged; } }

	public class ResyncableInfo
	{
		public IResyncable resyncable;

		public ResyncableInfo(IResyncable resyncable)
		{
			Promise = null;
			this.resyncable = resyncable;
		}

		/// <summary>
		/// Promise stays null until StartResyncDeferred first runs, so a resyncable that has never
		/// started reports not pending.
		/// </summary>
		private IPromise Promise { get; set; }

		public bool IsPending
		{
			get
			{
				if(Promise == null)
					return false;
				return Promise.IsPending;
			}
		}

		public IPromise StartResyncDeferred(ResyncReason reason, ILogger logger)
		{
			logger.Trace("Resync {0} Started for {1}", reason, resyncable.GetType());
			// The stored promise is the chained one, so IsPending also covers the logging
			// continuation. The rethrow keeps each failure propagating to WhenAll.
			Promise = resyncable.Resync(reason).Then(() =>
			{
				logger.Trace("Resync {0} Complete for {1}", reason, resyncable.GetType());
			}).Catch((exception) =>
			{
				logger.Error( "Resync {0} failed in {1}\n\n{2}", reason, resyncable.GetType(), exception );
				throw exception;
			});
			return Promise;
		}
	}
}
