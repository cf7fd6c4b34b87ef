/*
 * Tracks the progress of named loading promises and publishes it to the UI through
 * change-notifying properties. Each promise is registered under a unique name. Each progress
 * report is held as pending, then applied on the Unity task scheduler, which writes it into the
 * Progress dictionary and the most-recent properties. Separately, changes to the game's
 * CurrentLoadState become a localization token string. In release builds that string is throttled,
 * so quick state changes are skipped.
 */
using System;
using System.Collections.Generic;

using Turbine;
using Turbine.ComponentModel;
using Turbine.Game;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Turbine.Collections;
using static Turbine.Guard;
using Turbine.Threading.Deferrable;
using Turbine.Unity;

namespace GameClient
{
	// This class is reliable for notifying the UI about the most recent progress that happened
	// (through the `MostRecentProgressName` and `MostRecentProgress` properties).  It is also
	// reliable for notifying the UI when a new load state happens (through the `CurrentLoadTokenString`
	// property).  
	[Service]
	public class LoadingProgressService : NotificationObject
	{
		/// <summary>
		/// Subscribes to the game's property changes so that load-state changes reach
		/// SetThrottledTokenString. A null logManager is handled through EnsureInstance.
		/// </summary>
		public LoadingProgressService(IUnityTaskScheduler taskScheduler, RoninGame roninGame, IUnityEnvironment unityEnvironment, ILogManager logManager = null)
		{
			TaskScheduler = taskScheduler;
			Log = ILogManagerExtensions.EnsureInstance(logManager).GetLogger<LoadingProgressService>();
			this.unityEnvironment = unityEnvironment;
			
			roninGame.PropertyChanged += RoninGame_PropertyChanged;
		}

		private ILogger Log { get; set; }
		protected IUnityTaskScheduler TaskScheduler { get; private set; }

		/// <summary>
		/// Returns the live dictionary, not a copy. A registered name maps to null until its first
		/// progress report has been applied by a queued task.
		/// </summary>
		public IDictionary<string, object> Progress
		{
			get
			{
				return progressObjects;
			}
		}

		private IUnityEnvironment unityEnvironment;
		private object pendingProgressUpdatesLock = new object();
		/// <summary>
		/// Holds the latest progress per name that no queued task has applied yet. It is read and
		/// written only under pendingProgressUpdatesLock.
		/// </summary>
		private IDictionary<string, object> pendingProgressUpdates = new Dictionary<string, object>();
		private object progressObjectsLock = new object();
		/// <summary>
		/// Holds one entry per registered name. RegisterProgress adds the entry, and the task
		/// queued by UpdateProgress overwrites its value.
		/// </summary>
		private IDictionary<string, object> progressObjects = new NotifyStringDictionary<object>();

		private string mostRecentProgressName;
		public string MostRecentProgressName
		{
			get
			{
				return mostRecentProgressName;
			}
			private set
			{
				SetProperty(ref mostRecentProgressName, value, "MostRecentProgressName");
			}
		}

		private object mostRecentProgress;
		public object MostRecentProgress
		{
			get
			{
				return mostRecentProgress;
			}
			private set
			{
				SetProperty(ref mostRecentProgress, value, "MostRecentProgress");
			}
		}

		private string currentLoadTokenString;
		public string CurrentLoadTokenString 
		{
			get 
			{
				return currentLoadTokenString;
			}
			set 
			{
				SetProperty(ref currentLoadTokenString, value, "CurrentLoadTokenString");
			}
		}

		/// <summary>
		/// Gives the minimum number of seconds between two token-string assignments in non-debug
		/// builds.
		/// </summary>
		private	float currentLoadStringAssignmentDelay = 0.2f;
		/// <summary>
		/// Starts at construction time, so in a non-debug build a load state reported within 0.2 s
		/// of construction is dropped.
		/// </summary>
		private DateTime currentLoadStringTimestamp = DateTime.UtcNow;
		/// <summary>
		/// A load state missing from this map leaves CurrentLoadTokenString unchanged and does not
		/// restart the throttle.
		/// </summary>
		private Dictionary<LoadingState, LocalizationToken> LoadingStateTokenMap = new Dictionary<LoadingState, LocalizationToken>
		{
			{ LoadingState.CITY, LocalizationToken.LOADING_CITY },
			{ LoadingState.CITYBUNDLES, LocalizationToken.LOADING_CITYBUNDLES },
			{ LoadingState.CITYPROMISE, LocalizationToken.LOADING_CITYPROMISE },
			{ LoadingState.COMBATMAP, LocalizationToken.LOADING_COMBATMAP },
			{ LoadingState.COMBATMAPBUNDLES, LocalizationToken.LOADING_COMBATMAPBUNDLES },
			{ LoadingState.COMBATMAPPROMISE, LocalizationToken.LOADING_COMBATMAPPROMISE },
			{ LoadingState.FTUE, LocalizationToken.LOADING_FTUE },
			{ LoadingState.KINGDOMMAP, LocalizationToken.LOADING_KINGDOMMAP },
			{ LoadingState.KINGDOMMAPBUNDLES, LocalizationToken.LOADING_KINGDOMMAPBUNDLES },
			{ LoadingState.LANGUAGE, LocalizationToken.LOADING_LANGUAGE },
			{ LoadingState.MAKEBUNDLESRESIDENT, LocalizationToken.LOADING_MAKEBUNDLESRESIDENT },
			{ LoadingState.PLAYERINFOLOAD, LocalizationToken.LOADING_PLAYERINFOLOAD },
			{ LoadingState.RAISINGCURTAIN, LocalizationToken.LOADING_RAISINGCURTAIN },
			{ LoadingState.STARTGAMELOAD, LocalizationToken.LOADING_STARTGAMELOAD },
		};

		private void RoninGame_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentLoadState")
			{
				var roninGame = sender as RoninGame;
				SetThrottledTokenString(roninGame.CurrentLoadState);
			}
		
		}

		public void SetThrottledTokenString( LoadingState loadingState ) 
		{
			if(unityEnvironment.IsDebugBuild)
			{
				// For debug builds, set the CurrentLoadTokenString no matter what
				// as it's a valuable debugging utility.
				CurrentLoadTokenString = loadingState.ToString();
				return;
			}

			// It is too quick to actually show a change in load state to the player.
			// So we enforce a slight delay before setting the token string.
			if ( ( DateTime.UtcNow - currentLoadStringTimestamp ).TotalSeconds < currentLoadStringAssignmentDelay ) 
			{
				// A dropped state is not retried. For example, if states arrive 0.1 s and 0.3 s
				// after the last assignment, the first is skipped and the second is shown if it is
				// mapped.
				return;
			}

			LocalizationToken token;
			// If there is a string set for the current LoadingState...
			if( LoadingStateTokenMap.TryGetValue( loadingState, out token ) ) 
			{
				CurrentLoadTokenString = token.ToString();
				// The timestamp moves only when a string is actually assigned.
				currentLoadStringTimestamp = DateTime.UtcNow;
			}

			return;
		}

		public void ClearMostRecentProgress()
		{
			// Clearing happens on the same scheduler that applies progress updates, not on the
			// calling thread.
			TaskScheduler.QueueTask(() =>
			{
				MostRecentProgressName = null;
				MostRecentProgress = null;
			});
		}

		private void UpdateProgress(string name, object args)
		{
			// Reports for the same name are coalesced. Only the first report since the last
			// applied one queues a task. If reports 0.1, 0.5 and 0.9 arrive before that task runs,
			// one task runs and publishes 0.9.
			bool queueTask = false;

			lock (pendingProgressUpdatesLock)
			{
				queueTask = !pendingProgressUpdates.ContainsKey(name);
				// A later report overwrites the pending one, so the queued task always sees the
				// newest value.
				pendingProgressUpdates[name] = args;
			}
			
			if (queueTask)
			{
				TaskScheduler.QueueTask(() =>
				{
					object progress;
					lock (pendingProgressUpdatesLock)
					{
						// Taking the value and removing the key together means any report that
						// arrives afterwards queues a fresh task.
						pendingProgressUpdates.TryGetValue(name, out progress);
						pendingProgressUpdates.Remove(name);
					}

					lock (progressObjectsLock)
					{
						progressObjects[name] = progress;
					}

					// These are set outside both locks, and their setters raise property-change
					// notifications.
					MostRecentProgressName = name;
					MostRecentProgress = progress;
					Log.Trace("{0} Progress: {1}", name, progress);
				});
			}
		}

		private void CleanupProgress(string name)
		{
			lock (progressObjectsLock)
			{
				progressObjects.Remove(name);
			}
		}

		/// <summary>
		/// Throws through Argument.IsTrue if the name is already registered. Otherwise it adds a
		/// null placeholder and returns the chained promise, whose Progress callback sends each
		/// report to UpdateProgress.
		/// </summary>
		public IPromise RegisterProgress(string name, IPromise progressPromise)
		{
			lock (progressObjectsLock)
			{
				Argument.IsTrue(!progressObjects.ContainsKey(name), "name", "Progress promise for {0} has already been registered.", name);
				progressObjects.Add(name, null);

				return progressPromise.Progress((args) => UpdateProgress(name, args)).Always((Exception exc) => { });
			}
		}

		/// <summary>
		/// Works the same as the non-generic overload, but keeps the promise's result type.
		/// </summary>
		public IPromise<T> RegisterProgress<T>(string name, IPromise<T> progressPromise)
		{
			lock (progressObjectsLock)
			{
				Argument.IsTrue(!progressObjects.ContainsKey(name), "name", "Progress promise for {0} has already been registered.", name);
				progressObjects.Add(name, null);

				return progressPromise.Progress((args) => UpdateProgress(name, args)).Always((T _, Exception exc) => { });
			}
		}
	}

	/// <summary>
	/// Resolves the service from ServiceProvider.Current, so the service must be resolvable there
	/// before either method is called.
	/// </summary>
	public static class LoadingProgressServicePromiseExtensions
	{
		public static IPromise RegisterProgress(this IPromise promise, string name)
		{
			LoadingProgressService loadingProgressService = ServiceProvider.Current.GetRequiredService<LoadingProgressService>();
			return loadingProgressService.RegisterProgress(name, promise);
		}

		public static IPromise<T> RegisterProgress<T>(this IPromise<T> promise, string name)
		{
			LoadingProgressService loadingProgressService = ServiceProvider.Current.GetRequiredService<LoadingProgressService>();
			return loadingProgressService.RegisterProgress<T>(name, promise);
		}
	}
}
