#region usings

using GameClient;
using UnityEngine;
#endregion

namespace GameClient
{
    /// <summary>
    /// Picks the first game mode and transitions to it
    /// </summary>
    public class StartSceneManager : MonoBehaviour
    {
        #region Inspector Variables

        [SerializeField]
        private eGameMode m_NextGameMode = eGameMode.City;

        #endregion


        #region Unity API

        void Start()
        {
            Load();
        }

        /// <summary>
        /// An active FTUE sequence sends the player to FTUE first, otherwise to the City.
        /// </summary>
        private void Load()
        {
            var ftueModel = Turbine.ServiceProviderExtensions.GetService<FTUEModel>(Turbine.ServiceProvider.Current);
            if (ftueModel.CurrentSequence != null)
            {
                m_NextGameMode = eGameMode.FTUE;
            }
            else
            {
                m_NextGameMode = eGameMode.City;
            }

            GameModeManager.Current.TransitionToGameModeDeferred(m_NextGameMode);
            // The manager removes itself after the transition starts, and its OnDestroy frees
            // unused assets.
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // When this scene/game object is being destroyed, its time to unload all the resources
            // from memory that we can no longer use (Resources gets unloaded after the scene ends/becomes invalid)
            Resources.UnloadUnusedAssets();
        }

        #endregion
    }
}
