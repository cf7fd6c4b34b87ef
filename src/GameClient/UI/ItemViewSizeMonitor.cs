/*
 * Reports size changes of its RectTransform through OnSizeChanged, tagged with index so a listener
 * can tell which item resized.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient.UI
{
    public class ItemViewSizeMonitor: UIBehaviour
    {
        private RectTransform rectTransform;

        /// <summary>
        /// Set by whatever owns the view, and passed on unchanged with each size event.
        /// </summary>
        public int index;

        public RectTransform RectTransform
        {
            get
            {
                if(this.rectTransform == null)
                {
                    this.rectTransform = GetComponent<RectTransform>();
                }

                return rectTransform;
            }
        }


        [System.Serializable]
        public class ItemViewSizeChanged: UnityEngine.Events.UnityEvent<int, Rect> { }
        public ItemViewSizeChanged OnSizeChanged = new ItemViewSizeChanged();

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            // Fire the event if our object is active and ready
            if(gameObject.activeInHierarchy)
            {
                // Events are raised only while the object is active in the hierarchy, so dimension
                // changes on inactive views go unreported.
                this.OnSizeChanged.Invoke(index, RectTransform.rect);
            }
        }
    }
}
