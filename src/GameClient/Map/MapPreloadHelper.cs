/*
 * Preloads the map around the player's home, then drives the map presenter's request queue every
 * frame. When the player's home promise resolves, a coroutine on the shared MonoBehaviourHost
 * waits until the presenter exists and then waits delayStartSec. It then expands the home location
 * into a visible-area rectangle, asks the presenter to preload it, and starts the per-frame update
 * coroutine. A transition into the combat map disposes the helper, and OnDispose unsubscribes from
 * game-mode events and stops whichever coroutines were started.
 */
namespace GameClient.Map
{
	using System;
	using System.Collections;
	using GameShared.Map;
	using MapServiceClient;
	using Turbine;
	using Turbine.ComponentModel;
	using Turbine.Threading;
	using Turbine.Threading.Deferrable;
	using Turbine.Unity;
	using UnityEngine;

	public class MapPreloadHelper : DisposableObject
	{
		#region PrivateFields
		private static readonly float delayStartSec = 0;
		/// <summary>
		/// The constructor reads this as milliseconds, so the time constraint covers a 5 ms slice.
		/// </summary>
		private static readonly float maxTimeConstraint = 5.0f;
		private static readonly int visibleAreaWidth = 10;
		private static readonly int visibleAreaHeight = 18;

		private TimeSpan maxTimeSlice;
		private TimeConstraint timeConstraint;
		private IValueOwner<MapPresenter> mapPresenter;

		private Coroutine initializeMapPresenterRoutine;
		private Coroutine updateRoutine;
		#endregion

		#region Constructors
		public MapPreloadHelper()
		{
			mapPresenter = ServiceProvider.Current.GetRequiredService<IValueOwner<MapPresenter>>();

			GameModeManager gameModeManager = GameModeManager.Current;
			gameModeManager.GameModeTransitionStart += UpdateForGameModeTransition;

			PlayerModel playerModel = ServiceProvider.Current.GetRequiredService<PlayerModel>();
			playerModel.PlayerHomePromise.Then(OnHomeRetrieved);

			maxTimeSlice = TimeSpan.FromMilliseconds(maxTimeConstraint);
			timeConstraint = new TimeConstraint(maxTimeSlice);
		}
		#endregion

		#region PrivateMethods

		private void UpdateForGameModeTransition(object sender, GameModeTransitionEventArgs eventArgs)
		{
			if (eventArgs.GameMode == eGameMode.CombatMap)
			{
				// We are transitioning into the combat map and thus no longer need our preloader
				Dispose();
			}
		}
		#endregion

		#region DisposableObject
		public void OnDispose()
		{
			GameModeManager gameModeManager = GameModeManager.Current;
			if (gameModeManager != null)
			{
				gameModeManager.GameModeTransitionStart -= UpdateForGameModeTransition;
			}

			MonoBehaviourHost host = MonoBehaviourHost.Instance;
			if(null != host)
			{
				// Either handle is still null if its coroutine never started, for example when
				// disposal happens before the home is retrieved.
				if (initializeMapPresenterRoutine != null)
				{
					host.StopCoroutine(initializeMapPresenterRoutine);
				}
				if (updateRoutine != null)
				{
					host.StopCoroutine(updateRoutine);
				}
			}
		}
		#endregion

		#region Coroutines
		public IEnumerator Update()
		{
			// Runs once per frame and ends when the presenter value becomes null; the time
			// constraint is reset before each queue update.
			while (mapPresenter.Value != null)
			{
				timeConstraint.Reset();
				mapPresenter.Value.UpdateRequestQueue();
				yield return null;
			}
		}
		#endregion

		#region Events
		private void OnHomeRetrieved()
		{
			initializeMapPresenterRoutine = MonoBehaviourHost.Instance.StartCoroutine(InitializeMapPresenter());
		}

		private IEnumerator InitializeMapPresenter()
		{
			// Polls each frame because the presenter may not exist yet when the home promise
			// resolves.
			while (null == mapPresenter.Value)
			{
				yield return null;
			}

			yield return new WaitForSeconds(delayStartSec);

			// Now preload the map area around the home position
			PlayerModel playerModel = ServiceProvider.Current.GetRequiredService<PlayerModel>();
			MapRect visibleArea = playerModel.MapHome.location;
			// The home location is grown around its centre by visibleAreaWidth and
			// visibleAreaHeight before being preloaded.
			visibleArea.ExpandCentered(visibleAreaWidth, visibleAreaHeight);
			mapPresenter.Value.PreloadArea(visibleArea);

			// The per-frame queue update starts only after the preload request has been issued.
			updateRoutine = MonoBehaviourHost.Instance.StartCoroutine(Update());
		}
		#endregion
	}
}
