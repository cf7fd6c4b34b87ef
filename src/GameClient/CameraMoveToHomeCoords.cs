/*
 * Moves the camera to the player's home plot and, through GoalNode, brings a map node into view. A
 * pending move is stored in desiredLocation and locationDirty and carried out in Update, which
 * centres the translation control on the rectangle and raises OnMoveToHomeComplete. Start and each
 * home update run ExecuteGoHome, which waits for the home promise on the Unity scheduler and then
 * marks the home as the pending move. Once the camera is teleported, pending moves are dropped and
 * later automatic home moves are skipped for this component's lifetime.
 */
using System;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient {
    public class CameraMoveToHomeCoords : MonoBehaviour {

        public event EventHandler<EventArgs> OnMoveToHomeComplete;

        private IPromise getHomePromise;
        
        private GameCameraDirector cameraDirector;

        [SerializeField]
        private float viewAreaScaleFactorY = .85f;
        [SerializeField]
        private float viewAreaOffsetFactorY = .2f;
        
        private static readonly Vector2 CameraBottomLeft = new Vector2(0, 0);
        
        private NodeMapObject goalNode;
        public NodeMapObject GoalNode {
            get { return goalNode; }
            set {
                goalNode = value;
                if (goalNode != null) {
                    // Go to new Node if it is not visible within the current view area
                    var screenWidth = cameraDirector.PixelWidth;
                    var viewAreaScreenHeight = cameraDirector.PixelHeight;
                    
                    var viewBottomLeft = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, new Vector2(CameraBottomLeft.x, CameraBottomLeft.y + viewAreaScreenHeight * viewAreaOffsetFactorY));
                    var viewTopRight = new Vector2(screenWidth, viewAreaScreenHeight * viewAreaScaleFactorY);
                    var viewTopRightWorld = CameraDirectorUtils.ProjectScreenToWorldPoint(cameraDirector.ActiveCamera, viewTopRight);

                    var viewSize = viewTopRightWorld - viewBottomLeft;
                    // A world rectangle on the x/z plane built from the two projected corners.
                    var viewArea = new Rect(viewBottomLeft.x, viewBottomLeft.z, viewSize.x, viewSize.z);

                    // The node's area centre x and y are treated as world x and z; the camera
                    // focuses there without a lock, and only when the centre lies outside the
                    // band.
                    var goalPos = new Vector2(GoalNode.GetInteractableArea().Center.x, GoalNode.GetInteractableArea().Center.y);
                    if(!viewArea.Contains(goalPos)){
                        cameraDirector.AnimationControl.FocusPoint(new Vector3(goalPos.x, 0, goalPos.y), lockCamera:false);
                    }
                }
            } 
        }

        private void Start() {
            cameraDirector = GetComponent<GameCameraDirector> ();

            // locationDirty starts true, so the first Start requests the home once. Clearing it
            // stops Update from moving to an unset desiredLocation before the promise resolves.
            if (locationDirty) {
                locationDirty = false;
                ExecuteGoHome ();
            }

            ServiceProvider.Current.GetRequiredService<PlayerModel> ().HomeInfoUpdatedEvent += HandleHomeChanged;

            cameraDirector.TranslationControl.OnCameraTeleported += HandleCameraTeleported;
        }

        private bool cameraTeleported = false;

        private void HandleCameraTeleported()
        {
            cameraTeleported = true;
            // Discards any move that was pending when the teleport happened.
            locationDirty = false;
        }

        public void MoveToHome() {
            if (PlayerModel.Current.MapHome == null) {
                return;
            }
                
            // Moves immediately, bypassing Update and the teleport flag.
            MoveToLocation (PlayerModel.Current.MapHome.location);
        }
        
        private void HandleHomeChanged(object sender, EventArgs args) {
            ExecuteGoHome ();
        }

        private IPromise ExecuteGoHome() {
            // Reuses a pending promise, so repeated home updates do not queue duplicate
            // continuations.
            if (getHomePromise != null && getHomePromise.IsPending) {
                return getHomePromise;
            }

            getHomePromise = PlayerModel.Current.PlayerHomePromise.Then (Scheduler, () => {
                if(!cameraTeleported){
                    SetDesiredLocationAsHome ();
                }
            });

            return getHomePromise;
        }

        private void Update() {

            if (locationDirty) {
                MoveToLocation (desiredLocation);
                locationDirty = false;
            }
        }

        /// <summary>
        /// Static, so every instance shares the same pending target.
        /// </summary>
        private static MapRect desiredLocation;
        private bool locationDirty = true;

        private void SetDesiredLocationAsHome() {
            if (PlayerModel.Current.MapHome == null) {
                return;
            }

            desiredLocation = PlayerModel.Current.MapHome.location;
            locationDirty = true;
        }

        private void MoveToLocation(MapRect loc) {
            // Centre of the rectangle: X = 10, Width = 4, Y = 20, Height = 6 gives (12, 0, 23).
            cameraDirector.TranslationControl.MoveTo(new Vector3(loc.X + loc.Width * .5f, 0, loc.Y + loc.Height * .5f));
            SendMoveToHomeComplete();
        }

        private ITaskScheduler Scheduler
        {
            get { return ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(); }
        }

        private void SendMoveToHomeComplete(){
            if(OnMoveToHomeComplete != null){
                OnMoveToHomeComplete(this, new EventArgs());
            }
        }
        
        private void OnDestroy()
        {
            // GetService is used instead of GetRequiredService, and both lookups are null-checked,
            // because the services may already be gone during teardown.
            if (ServiceProvider.Current != null)
            {
                var playerModel = ServiceProvider.Current.GetService<PlayerModel>();
                if (playerModel != null)
                {
                    playerModel.HomeInfoUpdatedEvent -= HandleHomeChanged;
                }
            }
        }
    }
}
