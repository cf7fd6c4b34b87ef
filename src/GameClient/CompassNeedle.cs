/*
 * Rotates this UI needle so it points from the ground spot seen behind it to the center of the
 * selected map rectangle. On enable, it runs only if the game mode matches modeForCamera. It then
 * finds the game camera and UI camera, subscribes to camera move, teleport and animation events,
 * and refreshes once. Each camera event arms a one-shot post-render callback, so the needle is
 * recomputed after the game camera has rendered its new position. OnDisable removes those
 * subscriptions and any armed callback.
 */
using System.Linq;
using UnityEngine;
using GameShared.Map;
using Turbine.Unity;
using GameShared;

namespace GameClient
{
    public class CompassNeedle : NotificationMonoBehaviour
    {
        [SerializeField]
        protected eGameMode modeForCamera = eGameMode.CombatMap;
        private CameraTranslationControl translator;
        private UICameraDirector uiCamera;
        private GameCameraDirector director;

        private MapRect? selectedLocation;
        /// <summary>
        /// Refresh runs only when the value actually changes and a camera director has been found.
        /// Otherwise the needle keeps its rotation until the next camera event.
        /// </summary>
        public MapRect? SelectedLocation { get { return selectedLocation; } set { if (SetProperty(ref selectedLocation, value) && director != null) { Refresh(director.ActiveCamera); } } }

        private void OnEnable()
        {
            // In any other mode nothing is subscribed, so camera events will not rotate this
            // needle.
            if (GameModeManager.Current.CurrentMode != modeForCamera)
            {
                return;
            }
            this.director = CameraCollectionService.Current.GetCamera<GameCameraDirector>(modeForCamera);
            if (this.director == null)
            {
                this.Logger.Error("Compass Needle cannot find an active camera.");
                return;
            }

            // The UI camera renders the needle itself. Refresh uses it to turn the needle's world
            // position into a viewport point.
            this.uiCamera = CameraCollectionService.Current.GetCamera<UICameraDirector>(eGameMode.Start);
            this.translator = this.director.TranslationControl;
            this.translator.OnCameraMove += OnGoalPosChanged;
            this.translator.OnCameraTeleported += CameraPositionChanged;
            this.director.AnimationControl.OnAnimUpdate += CameraPositionChanged;
            this.director.AnimationControl.OnAnimComplete += CameraPositionChanged;

            this.Refresh(this.director.ActiveCamera);
        }

        private void OnDisable()
        {
            Camera.onPostRender -= this.onPostRender;
            if (translator != null)
            {
                this.translator.OnCameraMove -= OnGoalPosChanged;
                this.translator.OnCameraTeleported -= CameraPositionChanged;
            }
            if (director != null)
            {
                this.director.AnimationControl.OnAnimComplete -= CameraPositionChanged;
                this.director.AnimationControl.OnAnimUpdate -= CameraPositionChanged;
            }
        }

        private void OnGoalPosChanged(Vector3 delta)
        {
            if (!gameObject.activeInHierarchy) return;

            // Removing before adding keeps at most one subscription from this instance. However
            // many camera events arrive before the next render, only one Refresh follows.
            Camera.onPostRender -= this.onPostRender;
            Camera.onPostRender += this.onPostRender;
        }

        private void CameraPositionChanged()
        {
            if (!gameObject.activeInHierarchy) return;

            Camera.onPostRender -= this.onPostRender;
            Camera.onPostRender += this.onPostRender;
        }

        private void onPostRender(Camera cam)
        {
            // Camera.onPostRender fires for every camera. Renders by other cameras leave the
            // handler armed until the game camera renders.
            if (cam != director.ActiveCamera) return;

            // prevent this handler from executing again
            Camera.onPostRender -= this.onPostRender;

            Refresh(cam);
        }

        /// <summary>
        /// Works in the 2D map plane, where map y is world z. Example: if the needle's ground point
        /// is (10, 10) and the selected center is (10, 20), dir is (0, 10), Atan2 gives 90 degrees,
        /// and the needle is turned 90 degrees about the z axis.
        /// </summary>
        private void Refresh(Camera cam)
        {
            // we should have a selected location
            if (!this.SelectedLocation.HasValue) return;

            // get our current position as a world ray
            Vector3 selectedSpot = new Vector3(this.SelectedLocation.Value.Center.x, this.SelectedLocation.Value.Center.y);
            // The needle's position is turned into a viewport point by the UI camera. A ray is
            // then cast through that same viewport point of the game camera.
            Ray myRay = cam.ViewportPointToRay(uiCamera.ActiveCamera.WorldToViewportPoint(this.transform.position));

            // compute coordinate where myRay intersects ground (y=0)
            float dist = -myRay.origin.y / myRay.direction.y;
            // dist solves origin.y + dist * direction.y = 0. Example: origin y 10 and direction y
            // -0.5 give dist 20, a point on the ground plane.
            Vector3 myPosition = myRay.origin + (myRay.direction * dist);
            // World z moves into y so this point matches the (x, y) layout of the MapRect center.
            myPosition.y = myPosition.z;
            myPosition.z = 0;

            // convert to select coordinate to a local direction
            Vector3 dir = (selectedSpot - myPosition);

            // compute angle to that direction, in degrees
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // rotate the needle to that angle
            gameObject.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
    }
}
