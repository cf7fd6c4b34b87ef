using Turbine;
using Turbine.Unity;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Logging;
using Turbine.Collections;
using Turbine.Bindings;
using Turbine.ComponentModel;

using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

using GameShared;
using GameShared.Map;
using GameClient.Map;
using GameClient.SeatsOfPower;

namespace GameClient
{
    /// <summary>
    /// Brief: Enables toggling from city to war by pressing a button.
    /// Decoupled from MainMenuPanelManager to make it simple to add this anywhere.
    /// Happens to work well with the More panel as well.
    /// </summary>
    public class ToggleCombatMap : MonoBehaviour
    {
        /// <summary>
        /// A fixed reason, so the lock taken in OnClick is the one released in Always.
        /// </summary>
        private static readonly string INPUT_IGNORE_REASON = "ToggleCombatMap";
        private ILogger Log;
        [SerializeField]
        eGameMode targetGameMode = eGameMode.City;

        void Awake()
        {
            Log = LogManager.GetLogger<ToggleCombatMap>();
        }

        /// <summary>
        /// Visually transition between maps and pass focus.
        /// </summary>
        public void OnClick()
        {

            // The camera is captured once, so the lock is released on this same director even if
            // the active camera changes during the transition.
            GameCameraDirector activeCamera = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
            // Input is locked for the whole transition so camera moves cannot fight it.
            activeCamera.LockCameraControl(INPUT_IGNORE_REASON, true);

            IPromise transitionPromise = null;

            // Any mode other than City is treated as the combat map and goes to City.
            if (GameModeManager.Current.CurrentMode == eGameMode.City)
            {
                // Close buildings when going city->war
                ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
                transitionPromise = SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap);
            }
            else
            {
                transitionPromise = SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.City);
            }

            // Errors are logged. Always releases the lock on both success and failure, so the
            // camera is never left locked.
            transitionPromise.Catch((ex) =>
            {
                Log.Error("Error while transitioning: {0}", ex);
            })
            .Always((ex) =>
            {
                activeCamera.LockCameraControl(INPUT_IGNORE_REASON, false);
            });
        }

        #region Debug for toggling to the Bennekin Heliport.
        //For testing purposes, this was added to target a region in GameState.
        public ICommand GoToSceneCommand
        {
            get
            {
                if (goToSceneCommand == null)
                {
                    goToSceneCommand = new RelayCommand(arg => GoToScene());
                }

                return goToSceneCommand;
            }
        }

        private ICommand goToSceneCommand;

        /// <summary>
        /// This is currently only being used to target Bennekin. 
        /// </summary>
        public void GoToScene()
        {
            // Both the stack and the queue are cleared, so no queued panel pops up over the new
            // scene.
            PanelViewService.Current.PanelViewStack.ClearPanels();
            PanelViewService.Current.PanelViewQueue.ClearPanels();
            // Goes to targetGameMode, which is set in the inspector and defaults to City.
            SceneTransitionVisualManager.Instance.TransitionScenesDeferred(targetGameMode);
        }
        #endregion


    }
}
