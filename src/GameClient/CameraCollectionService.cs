/*
 * Service that maps each game mode to one director per concrete director type. A director
 * registers under its own GameMode and runtime type, and a later registration for the same pair
 * replaces the earlier one. Lookups by mode and generic type return null when either level is
 * missing. GetActiveCamera uses GameModeManager's current mode.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.ComponentModel;


namespace GameClient
{
    [Service]
    public class CameraCollectionService : NotificationObject
    {
        public static CameraCollectionService Current
        {
            get
            {
                // Returns null when no provider exists, and AbstractCameraDirector uses that to
                // skip registering and unregistering.
                if (ServiceProvider.Current == null)
                    return null;
					
				return ServiceProvider.Current.GetRequiredService<CameraCollectionService>();
            }
        }
        private Dictionary<eGameMode, Dictionary<Type, AbstractCameraDirector>> gameModeToCameraType;
		
        public CameraCollectionService()
        {
            this.gameModeToCameraType = new Dictionary<eGameMode, Dictionary<Type, AbstractCameraDirector>>();
        }

        public T GetActiveCamera<T>() where T : AbstractCameraDirector
        {
            return GetCamera<T>(GameModeManager.Current.CurrentMode);
        }

        public T GetCamera<T>(eGameMode gameMode) where T : AbstractCameraDirector
        {
            Dictionary<Type, AbstractCameraDirector> cameras;
            if (!gameModeToCameraType.TryGetValue(gameMode, out  cameras))
                return null;

            AbstractCameraDirector camera;
            // Keys are exact runtime types, so a registered FTUECameraDirector is found by
            // GetCamera<FTUECameraDirector> but not by GetCamera<GameCameraDirector>.
            if (!cameras.TryGetValue(typeof(T), out camera))
                return null;

            return camera as T;
        }

        public void RegisterCamera(AbstractCameraDirector cameraDirector)
        {
            Dictionary<Type, AbstractCameraDirector> cameras;
            if (!gameModeToCameraType.TryGetValue(cameraDirector.GameMode, out  cameras))
            {
                cameras = new Dictionary<Type, AbstractCameraDirector>();
                gameModeToCameraType[cameraDirector.GameMode] = cameras;
            }
            // The newest director for this mode and type replaces any earlier one.
            cameras[cameraDirector.GetType()] = cameraDirector;
        }

        /// <summary>
        /// Removes only this instance, so a newer director that replaced this one stays
        /// registered.
        /// </summary>
        public void UnregisterCamera(AbstractCameraDirector cameraDirector)
        {
            Dictionary<Type, AbstractCameraDirector> cameras;
            if (!gameModeToCameraType.TryGetValue(cameraDirector.GameMode, out  cameras))
                return;

            Type cameraType = cameraDirector.GetType();

            AbstractCameraDirector camera;
            if (!cameras.TryGetValue(cameraType, out camera) || !ReferenceEquals(camera, cameraDirector))
                return;

            // The inner dictionary for the mode stays in the map even when it becomes empty.
            cameras.Remove(cameraType);
        }
    }
}
