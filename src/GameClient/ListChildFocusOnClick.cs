using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace GameClient
{
    // This class is used to force the list view to focus on child item on click
    // If the item extends a Turbine timed animation toggle button we have some special handling to avoid visual bugs
    class ListChildFocusOnClick : MonoBehaviour
    {
        [SerializeField]
        protected Transform RootTransform = null;
        [SerializeField]
        protected bool ChildIsAToggle = false;

        //The Tween responsible for repositioning the list container
        PositionTween tween = null;

        //Ensure that we don't forget about our state by keeping track of what state we are in
        bool toggled = false;

        [SerializeField]
        protected bool ResetToggleOnEnable = true;

        void OnEnable()
        {
            if (ResetToggleOnEnable)
            {
                this.toggled = false;
            }
        }

        public void FocusOnMe()
        {
            //If we are a toggle and are already toggled then a toggle off isn't focusing
            if (ChildIsAToggle && this.toggled)
            {
                // A tap on an already toggled item only clears the flag and does not move the
                // list.
                this.toggled = !this.toggled;
                return;
            }

            if (null != RootTransform && null != RootTransform.parent)
            {
                if (null == this.tween)
                {
                    // The tween is looked up once and cached; without a PositionTween on the
                    // parent nothing happens.
                    tween = RootTransform.parent.GetComponent<PositionTween>();

                    if (null == this.tween)
                    {
                        return;
                    }
                }

                //Delay the focus tween by an end of frame to allow for toggle buttons to get out of the way.
                StartCoroutine("DelayedTween");
            }
        }

        private IEnumerator DelayedTween()
        {
            yield return new WaitForEndOfFrame();

            // The flag flips when the tween runs, not on tap, so it tracks the toggle state after
            // the frame.
            this.toggled = !this.toggled;

            Vector3 newPos = RootTransform.parent.localPosition;
            // Moving the container by the negative of the child's local y brings the child to the
            // container's origin.
            newPos.y = -1f * RootTransform.localPosition.y;

            //Run the tween
            this.tween.From = RootTransform.parent.localPosition;
            this.tween.To = newPos;
            this.tween.Play();
        }
    }
}
