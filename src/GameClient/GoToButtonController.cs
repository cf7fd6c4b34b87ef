/*
 * Drives an on-screen button that points toward a selected map rectangle on the combat map and
 * moves the camera there when pressed. Setting SelectedLocation repositions the button and
 * refreshes the GoTo command. After OnEnable subscribes to the combat camera, camera move,
 * teleport and animation events also call UpdatePosition. UpdatePosition hides the button when
 * nothing is selected or, if hideInViewportBounds is set, when the location's min or max corner
 * already lies inside the configured viewport box; otherwise it pins the button to the edge of
 * that box through the UI camera. Outside combat mode, GoTo instead requests a deferred scene
 * transition.
 */
using UnityEngine;
using Turbine.ComponentModel;
using GameShared.Map;

namespace GameClient
{
    public class GoToButtonController : PanelView
    {
        /// <summary>
        /// Ground distance, in world units, between the screen centre and the target up to which
        /// Execute animates a camera focus instead of moving the camera directly.
        /// </summary>
        const float ANIMATE_CAMERA_THRESHOLD = 50f;
        /// <summary>
        /// Ground distance within which the camera counts as already on the target, so Execute runs
        /// the secondary command instead of moving.
        /// </summary>
        const float SECONDARY_COMMAND_THRESHOLD = 1f;

        [SerializeField]
        bool hideInViewportBounds = true;
        [SerializeField]
        Vector3 viewportOffset = Vector3.zero;
        /// <summary>
        /// These four values form a viewport box (0 to 1 on each axis) that both decides when the
        /// location counts as visible and clamps the button's position.
        /// </summary>
        [SerializeField]
        protected float viewportBoundsMinX = .025f;
        [SerializeField]
        protected float viewportBoundsMinY = .2f;
        [SerializeField]
        protected float viewportBoundsMaxX = .8f;
        [SerializeField]
        protected float viewportBoundsMaxY = .8f;
        /// <summary>
        /// Combat camera fetched in SubscribeToCamera; UpdatePosition and
        /// IsSelectedLocationInViewport dereference it, so they need OnEnable to have run first.
        /// </summary>
        GameCameraDirector cameraDirector;
        /// <summary>
        /// Camera through which the clamped viewport point is turned back into a world position,
        /// placing the button on the UI layer.
        /// </summary>
        UICameraDirector uiCamera;
        Vector3 cachedNewPosition;

        protected ICommand goToCommand;
        protected ICommand secondaryCommand;
        protected object secondaryCommandParameter;
        protected float distance;

        MapRect? selectedLocation;
        public ICommand GoTo
        {
            get
            {
                if (goToCommand == null)
                {
                    // Built on first read; CanExecute depends on SelectedLocation, which is why
                    // that setter refreshes this command.
                    goToCommand = new RelayCommand(arg => Execute(), arg => CanExecute());
                }
                return goToCommand;
            }
        }

        public ICommand SecondaryCommand
        {
            get
            {
                return secondaryCommand;
            }
            set
            {
                SetProperty(ref secondaryCommand, value, "SecondaryCommand");
            }
        }

        public object SecondaryCommandParameter
        {
            get
            {
                return secondaryCommandParameter;
            }
            set
            {
                SetProperty(ref secondaryCommandParameter, value, "SecondaryCommandParameter");
            }
        }

        public float Distance
        {
            get
            {
                return distance;
            }
            set
            {
                SetProperty(ref distance, value, "Distance");
            }
        }

        public MapRect? SelectedLocation
        {
            get
            {               
                return selectedLocation;
            }
            set
            {
                // Only a real change moves the button and re-evaluates whether GoTo can execute.
                if (SetProperty(ref selectedLocation, value, "SelectedLocation"))
                {
                    UpdatePosition();
                    goToCommand.SafeUpdate();
                }
            }
        }

        void Execute()
        {
            if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
            {
                GameCameraDirector cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);

                MapCoord center = SelectedLocation.Value.Center;
                Vector3 moveTo = new Vector3(center.x, 0, center.y);

                // Projects the viewport centre onto the ground to find the world point in the
                // middle of the screen; y is then zeroed so only horizontal distance counts.
                Vector3 camProjectedToWorld = CameraDirectorUtils.ProjectViewportToWorldPoint(this.cameraDirector.ActiveCamera, new Vector3(0.5f, 0.5f, 0f));
                Vector3 delta = moveTo - camProjectedToWorld;
                delta.y = 0;

                // Example: a target 0.5 units away with an executable secondary command runs that
                // command; 30 units away animates a focus; 80 units away moves the camera
                // directly. A secondary command that is null or cannot execute falls through to
                // the distance checks.
                if (delta.magnitude <= SECONDARY_COMMAND_THRESHOLD && SecondaryCommand != null && SecondaryCommand.CanExecute(SecondaryCommandParameter))
                {
                    SecondaryCommand.Execute(SecondaryCommandParameter);
                }
                else if (delta.magnitude <= ANIMATE_CAMERA_THRESHOLD)
                {
                    // UpdatePosition is passed as the completion callback, so the button
                    // re-evaluates its placement when the focus ends.
                    cameraDirector.AnimationControl.FocusPoint(moveTo, -1f, false, UpdatePosition);
                }
                else
                {
                    cameraDirector.TranslationControl.MoveTo(moveTo);
                }
            }
            else
            {
                // When not on the combat map, the switch to it is deferred and the selected
                // location is passed along instead of moving a camera.
                SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, SelectedLocation);
            }
        }

        bool CanExecute()
        {
            return SelectedLocation != null;
        }

        /// <summary>
        /// Subscribes only while the field is unset; once it is set, later enables just reposition
        /// the button.
        /// </summary>
        void OnEnable()
        {
            if (cameraDirector == null)
            {
                SubscribeToCamera(true);
            }

            UpdatePosition();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The Application.isPlaying check limits unsubscription to play mode.
            if ((cameraDirector != null) && Application.isPlaying)
            {
                SubscribeToCamera(false);
            }
        }

        void SubscribeToCamera(bool subscribe)
        {
            // Handlers are always removed before being added, so repeated subscribe calls never
            // stack, and calling with false only detaches.
            if (cameraDirector != null)
            {
                cameraDirector.TranslationControl.OnCameraMove -= OnCameraMove;
                cameraDirector.TranslationControl.OnCameraTeleported -= UpdatePosition;
                cameraDirector.AnimationControl.OnAnimUpdate -= UpdatePosition;
                cameraDirector.AnimationControl.OnAnimComplete -= UpdatePosition;
            }

            if (!subscribe) { return; }

            cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
            uiCamera = CameraCollectionService.Current.GetCamera<UICameraDirector>(eGameMode.Start);
            if (cameraDirector != null)
            {
                cameraDirector.TranslationControl.OnCameraMove += OnCameraMove;
                cameraDirector.TranslationControl.OnCameraTeleported += UpdatePosition;
                cameraDirector.AnimationControl.OnAnimUpdate += UpdatePosition;
                cameraDirector.AnimationControl.OnAnimComplete += UpdatePosition;
            }
        }

        /// <summary>
        /// Lets the delta-carrying move event reuse the parameterless UpdatePosition.
        /// </summary>
        void OnCameraMove(Vector3 delta)
        {
            UpdatePosition();
        }

        /// <summary>
        /// Only the min and max corners are tested, so a rectangle is treated as outside when
        /// neither of those two corners is in the box, even if another corner or its interior is.
        /// </summary>
        bool IsSelectedLocationInViewport()
        {
            if (!SelectedLocation.HasValue)
            {
                return false;
            }

            Vector3 castPoint = new Vector3(SelectedLocation.Value.Min.x, 0, SelectedLocation.Value.Min.y);
            Vector3 screenPoint = cameraDirector.ActiveCamera.WorldToViewportPoint(castPoint);
            if (IsBoundsWithinViewport(screenPoint))
            {
                return true;
            }

            castPoint = new Vector3(SelectedLocation.Value.MaxX, 0, SelectedLocation.Value.MaxY);
            screenPoint = cameraDirector.ActiveCamera.WorldToViewportPoint(castPoint);
            if (IsBoundsWithinViewport(screenPoint))
            {
                return true;
            }

            return false;
        }

        public void UpdatePosition()
        {
            if (!selectedLocation.HasValue)
            {
                Hide();
                return;
            }

            if (hideInViewportBounds && IsSelectedLocationInViewport())
            {
                Hide();
                return;
            }

            Show();

            Vector3 castPoint = new Vector3(SelectedLocation.Value.Center.x, 0, SelectedLocation.Value.Center.y);
            // viewportOffset shifts the anchor before clamping, so the offset point is what gets
            // pinned to the box.
            Vector3 screenPoint = cameraDirector.ActiveCamera.WorldToViewportPoint(castPoint) + viewportOffset;
            // Distance is measured on the ground plane from the camera's translation position, not
            // from the screen centre used in Execute.
            Vector3 cameraPos = new Vector3(cameraDirector.TranslationControl.Position.x, 0, cameraDirector.TranslationControl.Position.z);
            Vector3 delta = castPoint - cameraPos;
            Distance = delta.magnitude;

            // A negative z means the point lies behind the camera; y is negated before clamping to
            // counter the inverted projection.
            if (screenPoint.z < 0)
            {
                screenPoint.y *= -1;
            }

            // Example: with the default bounds, a viewport point of (1.3, -0.4) clamps to (0.8,
            // 0.2), pinning the button to the lower-right corner of the box.
            screenPoint.x = Mathf.Clamp(screenPoint.x, viewportBoundsMinX, viewportBoundsMaxX);
            screenPoint.y = Mathf.Clamp(screenPoint.y, viewportBoundsMinY, viewportBoundsMaxY);

            cachedNewPosition = uiCamera.ActiveCamera.ViewportToWorldPoint(screenPoint);
            // Keeps the button's own depth, so only x and y follow the target.
            cachedNewPosition.z = transform.position.z;
            transform.position = cachedNewPosition;
        }

        bool IsBoundsWithinViewport(Vector3 viewportPoint)
        {
            // The comparisons are inclusive, so a point exactly on a bound counts as inside.
            return viewportPoint.x >= viewportBoundsMinX
            && viewportPoint.x <= viewportBoundsMaxX
            && viewportPoint.y >= viewportBoundsMinY
            && viewportPoint.y <= viewportBoundsMaxY;

        }

        /// <summary>
        /// Inspector edits to the bounds or offset take effect immediately while playing.
        /// </summary>
        void OnValidate()
        {
            if (Application.isPlaying)
            {
                UpdatePosition();
            }
        }
    }
}
