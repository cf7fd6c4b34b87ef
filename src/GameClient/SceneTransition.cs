/*
 * Unity component whose lazily created commands let UI bindings toggle between city and combat
 * map, go to a configured mode, or return to the previous mode. Each command first reports a
 * rate-limited button-press analytics event. It then hands the actual transition to
 * SceneTransitionVisualManager.Instance. targetGameMode is shared state: the toggle command
 * overwrites it before going there.
 */
using System;
using UnityEngine;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;

using GameClient;

using ILogger = Turbine.Logging.ILogger;

namespace GameClient
{
    public class SceneTransition : MonoBehaviour
    {
        private ILogger Log;

        [Tooltip("The target game mode, if you know which mode to transition to. Only used if using binding to GoToSceneCommand.")]
        [SerializeField] private eGameMode targetGameMode = eGameMode.City;

        [Tooltip("The name of the button, used for sending analytics data.")]
        [SerializeField] private ButtonName buttonName = ButtonName.Unspecified;

        /// <summary>
        /// Starts at MinValue so the first press always passes the rate limit.
        /// </summary>
        private DateTime lastButtonPress = DateTime.MinValue;
        /// <summary>
        /// Minimum seconds between reported presses; presses inside this window still transition
        /// but send no analytics.
        /// </summary>
        private float rateLimitInterval = 1.0f;

        void Awake() => Log = LogManager.GetLogger<SceneTransition>();
        
        private ICommand toggleCombatMapCommand;
        /// <summary>
        /// Created on first access and cached, so repeated reads by bindings return the same
        /// command instance.
        /// </summary>
        public ICommand ToggleCombatMapCommand { get { return toggleCombatMapCommand ?? (toggleCombatMapCommand = new RelayCommand((arg) => { ToggleCombatAndCityDeferred(); })); } }

        private ICommand goToSceneCommand;
        public ICommand GoToSceneCommand { get { return goToSceneCommand ?? (goToSceneCommand = new RelayCommand((arg) => { GoToSceneDeferred(); })); } }

        private ICommand returnToPreviousSceneCommand;
        public ICommand ReturnToPreviousSceneCommand { get { return returnToPreviousSceneCommand ?? (returnToPreviousSceneCommand = new RelayCommand((arg) => { ReturnToPreviousScene(); })); } }

        /// <summary>
        /// Returns to the previously active game mode.
        /// </summary>
        private void ReturnToPreviousScene()
        {
            // The previous mode is used both as the analytics destination and as the transition
            // target.
            var lastMode = GameModeManager.Current.LastMode;
            SendButtonPressedEvent(lastMode);
            SceneTransitionVisualManager.Instance.TransitionScenesDeferred(lastMode);
        }

        /// <summary>
        /// Switches between combat and city views.
        /// </summary>
        private Turbine.Threading.Deferrable.IPromise ToggleCombatAndCityDeferred()
        {
            // Toggling is only defined from City or CombatMap; any other current mode fails this
            // guard before targetGameMode changes.
            Guard.State.IsTrue(GameModeManager.Current.CurrentMode == eGameMode.City
                || GameModeManager.Current.CurrentMode == eGameMode.CombatMap,
                "CurrentGameMode");

            // Example: from City the target becomes CombatMap, and from CombatMap it becomes City.
            // The field keeps that value, so a later GoToSceneCommand on this component goes to
            // the same mode.
            targetGameMode = GameModeManager.Current.CurrentMode == eGameMode.City ? eGameMode.CombatMap : eGameMode.City;

            return GoToSceneDeferred();
        }

        /// <summary>
        /// Transition to the specified game mode. Business rules should determine what that mode is and provide as arg or set targetGameMode.
        /// </summary>
        private Turbine.Threading.Deferrable.IPromise GoToSceneDeferred()
        {
            // Analytics errors are logged and swallowed so they never stop the transition below.
            try
            {
                SendButtonPressedEvent(targetGameMode);
            }
            catch (Exception ex)
            {
                Log.Error("{0}", ex);
            }
            return SceneTransitionVisualManager.Instance.TransitionScenesDeferred(targetGameMode);
        }

        private void SendButtonPressedEvent(eGameMode destination)
        {
            // Only a warning; the event is still sent with "Unspecified" as the button id.
            if (buttonName == ButtonName.Unspecified) { Log.Warn("ButtonName was unspecified! Will not be able to provide name to analytics!"); }

            try
            {
                // Example: a press 0.4 s after the last reported one is dropped, and the timestamp
                // is not moved, so the window always counts from the last event actually sent.
                if ((DateTimeService.Current.UtcNow - lastButtonPress).TotalSeconds < rateLimitInterval)
                {
                    return;
                }

                lastButtonPress = DateTimeService.Current.UtcNow;
                var data = new ButtonPress
                {
                    button_id = buttonName.ToString(),
                    current_scene_type = GameModeManager.Current.CurrentMode.ToString(),
                    button_destination = destination.ToString()
                };

                AnalyticEventUtils.ButtonPressed(data);
            }
            catch (Exception ex)
            {
                // Exceptions from building or sending the event stay here as warnings.
                Log.Warn("Failed to send button pressed event for combat map transition\n{0}", ex);
            }
        }
    }
}
