/*
 * Activates its game object only while the current game mode equals one of two configured modes.
 * Start applies the current mode and subscribes to completed transitions, and OnDestroy
 * unsubscribes when a service provider still exists.
 */
using Turbine;
using UnityEngine;
using Turbine.Unity;

namespace GameClient
{
    [DisallowMultipleComponent]
    public class GameModeMonitor : MonoBehaviour
    {
        public eGameMode activeGameMode;
        public eGameMode secondaryGameMode;

        private void Start()
        {
            // The subscription stays in place while the object is inactive, which lets a later
            // transition reactivate it.
            GameModeManager.Current.GameModeTransitionComplete += HandleGameModeTransition;
            UpdateActivation(GameModeManager.Current.CurrentMode);
        }
        
        private void OnDestroy()
        {
            var provider = ServiceProvider.Current;
            if (provider != null)
            {
                provider.GetRequiredService<GameModeManager>().GameModeTransitionComplete -=
                    HandleGameModeTransition;
            }
        }

        private void HandleGameModeTransition(object i_sender, System.EventArgs i_args)
        {
            // Assumes that transition events carry GameModeTransitionEventArgs.
            UpdateActivation(((GameModeTransitionEventArgs)i_args).GameMode);
        }

        private void UpdateActivation(eGameMode i_gameMode)
        {
            if((i_gameMode == activeGameMode) || (i_gameMode == secondaryGameMode))
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
