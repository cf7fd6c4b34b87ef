/*
 * Drives a vertical scroll list over a typed NotifyList and keeps the view pinned to a default
 * scroll position. OnScroll decides whether the user is close enough to that position for snapping
 * to stay on. While snapping is on, LateUpdate eases the position back to the default each frame.
 * A temporary stickiness widens the capture band after the component is enabled or after an item
 * is added near the default. Collection changes become the base class's add, remove and reset
 * events.
 */
using Turbine.Collections;
using Turbine.Logging;

using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
    public abstract class GenericScrollListController<T>: ScrollListController
    {
        [SerializeField]
        protected float defaultScrollPosition;


        /// <summary>
        /// Base half-width, in normalized scroll units, of the band around defaultScrollPosition
        /// within which scrolling keeps the list snapped.
        /// </summary>
        [SerializeField]
        protected float defaultStickiness = 0.01f;
        /// <summary>
        /// Extra band width that decays each LateUpdate. It is 1 after OnEnable, and 2 after an
        /// item is added while the list is at the default.
        /// </summary>
        protected float stickiness;

        protected static Turbine.Logging.ILogger log = LogManager.GetLogger<GenericScrollListController<T>>();


        protected const float StickinessOnItemAdded = 2f;


        protected float speed;
        protected bool scrollToDefault;

        protected ScrollRect scrollRect;
        public ScrollRect ScrollRect
        {
            get
            {
                if(scrollRect == null)
                {
                    scrollRect = GetComponentInParent<ScrollRect>();
                }
                return scrollRect;
            }
        }

        protected NotifyList<T> itemList;
        public NotifyList<T> ItemList
        {
            get
            {
                return this.itemList;
            }
        }

        protected virtual void Start()
        {
            ScrollRect.onValueChanged.AddListener(OnScroll);
        }

        protected virtual void OnEnable()
        {
            ScrollRect.verticalNormalizedPosition = defaultScrollPosition;
            scrollToDefault = true;
            // A stickiness of 1 makes the band wider than the usual 0 to 1 range, so scroll events
            // right after enabling keep snapping on.
            stickiness = 1f;
        }

        protected virtual void OnScroll(Vector2 position)
        {
            // With defaultStickiness 0.01 and stickiness decayed to 0.05, the position must be
            // within 0.06 of the default to stay snapped.
            if(Mathf.Abs(defaultScrollPosition - position.y) <= defaultStickiness + stickiness)
            {
                scrollToDefault = true;
            }
            else if(Mathf.Abs(defaultScrollPosition - position.y) > defaultStickiness + stickiness)
            {
                scrollToDefault = false;
            }
        }

        private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Changes touching several items are still routed by their starting index alone, after
            // a warning is logged.
            if((e.NewItems != null && e.NewItems.Count > 1) || (e.OldItems != null && e.OldItems.Count > 1))
            {
                Debug.LogWarning("May not handle the case where more than one item has changed correctly.");
            }

            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                this.IndexAdded(e.NewStartingIndex);
            }
            else if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                this.IndexRemoved(e.OldStartingIndex);
            }
            else if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                this.AssignedNewList();
            }
            else
            {
                //   We don't yet support replace or move.
                UnityEngine.Debug.LogError("Unsupported NotifyCollectionChangedEventArgs");
                return;
            }
        }

        protected virtual void IndexAdded(int oldStartingIndex)
        {
            // An addition boosts stickiness only when the list is already within defaultStickiness
            // of the default position.
            if(Mathf.Abs(ScrollRect.verticalNormalizedPosition - defaultScrollPosition) <= defaultStickiness)
            {
                stickiness = StickinessOnItemAdded;
            }

            this.OnIndexAdded.Invoke(oldStartingIndex);
        }

        protected virtual void IndexRemoved(int newStartingIndex)
        {
            this.OnIndexRemoved.Invoke(newStartingIndex);
        }

        protected virtual void AssignedNewList()
        {
            this.OnAssignedNewList.Invoke();
        }

        /// <summary>
        /// Reports 0 when no list is assigned.
        /// </summary>
        public override int Count
        {
            get
            {
                if(ItemList == null)
                {
                    return 0;
                }
                return this.ItemList.Count;
            }
        }

        private void LateUpdate()
        {
            // The decay is per frame, not per second: a stickiness of 2 falls below 0.1 after 29
            // frames.
            stickiness = stickiness * 0.9f;
            // Nothing is animated while the position is exactly the default position.
            if(scrollToDefault && ScrollRect.verticalNormalizedPosition != defaultScrollPosition)
            {
                // SmoothDamp uses the ScrollRect's elasticity as its smoothing time and keeps its
                // velocity in speed between frames.
                ScrollRect.verticalNormalizedPosition = Mathf.SmoothDamp(
                    ScrollRect.verticalNormalizedPosition,
                    defaultScrollPosition,
                    ref speed,
                    ScrollRect.elasticity,
                    Mathf.Infinity,
                    Time.deltaTime);
            }
        }
    }
}
