/*
 * Tracks which building is selected and places a selection marker over it, choosing an offset from
 * the building's state and playing a show or hide tween whenever the selection changes. Assigning
 * CurrentSelection drives everything. When the value actually changes, it copies the building's
 * world position into Position, whose setter first picks OffsetPosition from the serialized
 * offsets, and then it runs the tween. Opening any panel through CurrentPanelType clears the
 * selection, which hides the marker by the same path.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;


namespace Assets.Scripts.UI
{
    public class BuildingSelectionUIMonitor : NotificationMonoBehaviour
    {
        [SerializeField]
        private Vector3 standardOffset = new Vector3(0, 0, -2f);
        [SerializeField]
        private Vector3 progressOffset = new Vector3(0, 0, -7f);
        [SerializeField]
        private Vector3 ruralOffset = new Vector3(0, 0, 0f);
        [SerializeField]
        private Vector3 healingOffset = new Vector3(0, 0, 0f);
        private Vector3 position;
        public Vector3 Position
        {
            get { return position; }
            set
            {
                // The offset is chosen from the selection's state before Position is stored.
                // Buildings that are upgrading, training, crafting or healing get the progress
                // offset.
                if (CurrentSelection != null && (CurrentSelection.IsUpgrading || CurrentSelection.IsTraining || CurrentSelection.IsCrafting || CurrentSelection.IsHealing))
                {
                    OffsetPosition = progressOffset;
                }
                else if (CurrentSelection != null && CurrentSelection.IsHealing)
                {
                    OffsetPosition = healingOffset;
                }
				else if(CurrentSelection != null && CurrentSelection.isDestroyable)
				{
					OffsetPosition = ruralOffset;
				}
				else
				{
					OffsetPosition = standardOffset;
				}
				SetProperty(ref position, value, "Position"); 
			}
        }
			
        private Vector3 offsetPosition;
        public Vector3 OffsetPosition
        {
            get { return offsetPosition; }
            set
            {
                // Every offset is pushed five units further along negative z before it is stored;
                // for example, the default standardOffset of (0, 0, -2) is stored as (0, 0, -7),
                // and progressOffset (0, 0, -7) becomes (0, 0, -12).
                value.z = value.z - 5;
                SetProperty(ref offsetPosition, value, "OffsetPosition");
            }
        }

        private BuildingModelEntry currentSelection;
        public BuildingModelEntry CurrentSelection
        {
            get { return currentSelection; }
            set 
            {
                // Position and the tween update only when SetProperty reports a change, so
                // reassigning the same building does not replay the show animation.
                if (SetProperty(ref currentSelection, value, "CurrentSelection"))
                {
                    UpdatePosition();
                    AnimateTween();
                }
            }
        }

        public bool SelectionIsEmpty
        {
            get { return CurrentSelection == null || CurrentSelection.BuildingDID == DataID.Invalid; }
        }

        [SerializeField]
        private AbstractTween tweenOnShow;

        private bool IsShowing
        {
            // This dereferences tweenOnShow without a check, and it is reached only from
            // AnimateTween after that method's null test.
            set { tweenOnShow.gameObject.SetActive(value); }
        }

        private void UpdatePosition()
        {
            // An empty selection leaves Position at the last building, so only the tween reacts to
            // clearing.
            if (!SelectionIsEmpty)
            {
                Position = CurrentSelection.GameObject.transform.position;
            }
        }

        private void AnimateTween()
        {
            if (tweenOnShow == null)
                return;

            if (SelectionIsEmpty)
            {
                // The object is deactivated only after the hide transition completes, so the hide
                // animation is visible while it plays.
                tweenOnShow.TransitionHide().Then(() => IsShowing = false);
            }
            else
            {
                // The object is activated before the show transition starts, because an inactive
                // object is not displayed.
                IsShowing = true;
                tweenOnShow.ForceComplete();
                tweenOnShow.TransitionShow();
            }
        }

        private PanelType currentPanelType;
        public PanelType CurrentPanelType
        {
            get { return currentPanelType; }

            set
            {
                currentPanelType = value;

                // Any panel other than None clears the selection and so hides the marker;
                // switching back to None does not restore it.
                if (CurrentPanelType != PanelType.None && CurrentSelection != null)
                {
                    CurrentSelection = null;
                }
            }
        }
    }
}
