/*
 * Drives an arrow panel that appears when the player's home kingdom is off screen. The arrow sits
 * toward home inside a clamped viewport box and exposes its map distance for binding. Its command
 * moves the combat map camera home, or transitions to the combat map at home from any other mode.
 * UpdatePosition runs on camera move, teleport and animation events, when advanced teleport turns
 * off, and when the panel queue returns to no panel. The arrow stays hidden while advanced
 * teleport is active or another panel is current. Service subscriptions are added in Awake and
 * Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using GameShared.Player;
using GameShared.Combat;
using GameClient.Map;

namespace GameClient
{
    public class GoHomeButtonController : PanelView
    {
        protected ICommand goHomeCommand;

        // Values defining the norm-viewport bounds within which the arrow will rotate
        [SerializeField] protected float viewportBoundsMinX = 0.025f;
        [SerializeField] protected float viewportBoundsMinY = 0.2f;
        [SerializeField] protected float viewportBoundsMaxX = 0.8f;
        [SerializeField] protected float viewportBoundsMaxY = 0.8f;

        private GameCameraDirector cameraDirector;
        private UICameraDirector uiCamera;
        /// <summary>
        /// Reused scratch value for the arrow's new UI world position.
        /// </summary>
        private Vector3 cachedNewPosition;

        /// <summary>
        /// Map-plane distance from the camera's translation position to the home center. It is
        /// updated only on paths where the arrow is shown.
        /// </summary>
        protected float distance;

        public GoHomeButtonController() 
            : base() 
        { }

        public ICommand GoHome
        {
            get
            {
                if (goHomeCommand == null)
                {
                    // Created once on first read. CanExecute returns true, so the command is
                    // always enabled.
                    goHomeCommand = new RelayCommand(
                        arg => this.Execute(),
                        arg => this.CanExecute()
                    );
                }
                return goHomeCommand;
            }
        }

        public float Distance
        {
            get { return this.distance; }
            set { SetProperty( ref this.distance, value); }
        }

        private void Awake()
        {
            ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>().OnAdvancedTeleportModeActiveChanged += AdvancedTeleportModel_OnAdvancedTeleportModeActiveChanged;
        }

        void Start()
        {
            PanelViewService.Current.PanelViewQueue.PropertyChanged += PanelViewQueue_PropertyChanged;
        }

        private void Execute()
        {
            // Already on the combat map, the camera component moves in place. From any other mode,
            // a scene transition to the combat map targets the home rectangle.
            if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
            {
                GameCameraDirector gameCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
                CameraMoveToHomeCoords homeCoords = gameCamera.GetComponent<CameraMoveToHomeCoords>();
                homeCoords.MoveToHome();
            }
            else
            {
                SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, PlayerModel.Current.MapHome.location);
            }
        }

        private bool CanExecute()
        {
            return true;
        }

        private void OnEnable()
        {
            // Camera handlers are attached only while no director is held, so a failed lookup is
            // retried on each enable. Every enable also refreshes the arrow.
            if( this.cameraDirector == null )
            {
                this.SubscribeToCamera( true );
            }

            this.UpdatePosition();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>().OnAdvancedTeleportModeActiveChanged -= AdvancedTeleportModel_OnAdvancedTeleportModeActiveChanged;
            PanelViewService.Current.PanelViewQueue.PropertyChanged -= PanelViewQueue_PropertyChanged;
            if (this.cameraDirector != null && Application.isPlaying)
            {
                this.SubscribeToCamera(false);
            }
        }

        private void SubscribeToCamera( bool subscribe )
        {
            // Handlers are always removed first, so calling with true again does not attach them
            // twice.
            if( this.cameraDirector != null )
            {
                this.cameraDirector.TranslationControl.OnCameraMove -= this.OnCameraMove;
                this.cameraDirector.TranslationControl.OnCameraTeleported -= this.UpdatePosition;
                this.cameraDirector.AnimationControl.OnAnimUpdate -= this.UpdatePosition;
                this.cameraDirector.AnimationControl.OnAnimComplete -= this.UpdatePosition;
            }

            if( subscribe == false )
            {
                return;
            }

            // Looks up the combat map camera whatever the current mode. If it is missing, no
            // handlers attach and cameraDirector stays null.
            this.cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
            this.uiCamera = CameraCollectionService.Current.GetCamera<UICameraDirector>(eGameMode.Start);
            if (this.cameraDirector != null)
            {
                this.cameraDirector.TranslationControl.OnCameraMove += this.OnCameraMove;
                this.cameraDirector.TranslationControl.OnCameraTeleported += this.UpdatePosition;
                this.cameraDirector.AnimationControl.OnAnimUpdate += this.UpdatePosition;
                this.cameraDirector.AnimationControl.OnAnimComplete += this.UpdatePosition;
            }
        }

        private void OnCameraMove(Vector3 delta)
        {
            this.UpdatePosition();
        }

        private void AdvancedTeleportModel_OnAdvancedTeleportModeActiveChanged(bool active)
        {
            // Hides when advanced teleport starts. When it ends, UpdatePosition decides whether to
            // show the arrow again.
            if (active)
            {
                if (this.IsShowing)
                {
                    this.Hide();
                }
            }
            else
            {
                this.UpdatePosition();
            }
        }

        private void PanelViewQueue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any panel becoming current hides the arrow. Returning to None lets UpdatePosition
            // decide.
            if (e.PropertyName == "CurrentPanelType")
            {
                if (PanelViewService.Current.PanelViewQueue.CurrentPanelType != PanelType.None)
                {
                    if (this.IsShowing)
                    {
                        this.Hide();
                    }
                }
                else
                {
                    this.UpdatePosition();
                }
            }
        }

        private void UpdatePosition()
        {
            if( this.cameraDirector == null || this.cameraDirector.ActiveCamera == null || PlayerModel.Current == null || PlayerModel.Current.MapHome == null )
            {
                return;
            }

            // Make sure advanced teleport mode is off (this may currently have delay associated with when model is active/when panel view queue is done animating) and panel view queue is none before showing
            if (ServiceProvider.Current.GetRequiredService<AdvancedTeleportModel>().AdvancedTeleportModeActive)
            {
                return;
            }
            if (PanelViewService.Current.PanelViewQueue.CurrentPanelType != PanelType.None)
            {
                return;
            }

            // Check if this view's kingdom is on-screen, if so, hide this object
            Vector3 kingdomMinPoint = new Vector3( PlayerModel.Current.MapHome.location.Min.x, 0f, PlayerModel.Current.MapHome.location.Min.y );
            // Two opposite corners of the home rectangle are projected. If either lands inside the
            // game viewport, home counts as on screen and the arrow hides.
            Vector3 viewportPoint = cameraDirector.ActiveCamera.WorldToViewportPoint( kingdomMinPoint );
            if (this.IsBoundsWithinViewport(viewportPoint))
            {
                this.Hide();
                return;
            }
            Vector3 kingdomMaxPoint = new Vector3( PlayerModel.Current.MapHome.location.MaxX, 0f, PlayerModel.Current.MapHome.location.MaxY );
            viewportPoint = cameraDirector.ActiveCamera.WorldToViewportPoint( kingdomMaxPoint );
            if (this.IsBoundsWithinViewport(viewportPoint))
            {
                this.Hide();
                return;
            }

            // If this object is not yet visible, we will begin to show it and rotate it to point to the home kingdom
            this.Show();

            // Otherwise, we have to modify the arrow to point to the kingdom, and move it within the UI-viewport bounds
            Vector3 kingdomCenter = new Vector3(PlayerModel.Current.MapHome.location.Center.x, PlayerModel.Current.MapHome.location.Center.y);
            // Show runs just before this point. The camera's world x and z are put into x and y so
            // they share the map plane with the home center.
            Vector3 cameraPortPosition = new Vector3(cameraDirector.TranslationControl.Position.x, cameraDirector.TranslationControl.Position.z);
            Vector3 direction = kingdomCenter - cameraPortPosition;
            // Atan2 returns radians here, which feed Cos and Sin directly below.
            float angle = Mathf.Atan2(direction.y, direction.x);

            // Convert angle to unit vector, then convert into viewport-quad norm values
            Vector3 normViewportPosition = new Vector3(0.5f + Mathf.Cos(angle) / 2, 0.5f + Mathf.Sin(angle) / 2, 0f);

            // The angle maps onto a circle of radius 0.5 around the viewport center, then is
            // clamped to the box. Example: angle 0 gives (1, 0.5), clamped to (0.8, 0.5). Angle
            // π/2 gives (0.5, 1), clamped to (0.5, 0.8).
            normViewportPosition.x = Mathf.Clamp( normViewportPosition.x, viewportBoundsMinX, viewportBoundsMaxX );
            normViewportPosition.y = Mathf.Clamp( normViewportPosition.y, viewportBoundsMinY, viewportBoundsMaxY );

            cachedNewPosition = uiCamera.ActiveCamera.ViewportToWorldPoint( normViewportPosition );
            // Keeping the current z leaves the arrow at its existing UI depth.
            cachedNewPosition.z = transform.position.z;
            transform.position = cachedNewPosition;

            this.Distance = direction.magnitude;
        }

        private bool IsBoundsWithinViewport( Vector3 viewportPoint )
        {
            // Inclusive 0 to 1 on both axes. The depth component is not checked.
            return viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f;
        }
    }
}
