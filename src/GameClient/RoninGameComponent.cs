using GameClient.PushNotifications;
using Turbine.Bindings;
using Turbine.Game;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient {
    /// <summary>
    /// Unity calls these two handlers by name on the component, so they must keep their exact names
    /// and signatures.
    /// </summary>
    public class RoninGameComponent : GameComponent<RoninGame> {

        public void OnApplicationQuit() 
        {
             AnalyticEventUtils.ExitGame();   
        }

        /// <summary>
        /// Pausing counts as leaving the game for analytics, so a pause followed by a quit can
        /// report an exit twice.
        /// </summary>
        public void OnApplicationPause(bool pauseStatus) 
        {
            // paused
            if(pauseStatus){
                // analytics
                AnalyticEventUtils.ExitGame();
            }
            else {
                // unpaused
                // unity can clean our local notifications from its internal coordinator when we pause, so we need to refresh when we come back
                var notificationService = NotificationService.Current;
                // Either the service or its local coordinator may be missing when the app resumes,
                // so the refresh is skipped rather than throwing.
                if(notificationService != null && notificationService.LocalCoordinator != null){
                    notificationService.LocalCoordinator.RefreshNotifications();
                }
            }
        }
    }
}
