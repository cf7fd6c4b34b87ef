using Turbine.Unity;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace GameClient.UI
{
    /// <summary>
    /// Base for list data sources: supplies counts, estimated sizes and views per index, and
    /// announces changes through index events.
    /// </summary>
    public abstract class ScrollListController: NotificationMonoBehaviour
    {
        [System.Serializable]
        public class ScrollListItemViewIndexEvent: UnityEvent<int> { }

        public UnityEvent OnAssignedNewList = new UnityEvent();
        public ScrollListItemViewIndexEvent OnIndexAdded = new ScrollListItemViewIndexEvent();
        public ScrollListItemViewIndexEvent OnIndexRemoved = new ScrollListItemViewIndexEvent();

        /// <param name="index">    Get the size of the view starting from this index. </param>
        public abstract float GetEstimatedWidth(int index);

        /// <param name="index">    Get the size of the view starting from this index. </param>
        public abstract float GetEstimatedHeight(int index);


        public abstract int Count
        {
            get;
        }

        public abstract void ReturnView(RectTransform rectTransform);

        public abstract RectTransform GetViewForIndex(int index);
        public abstract bool IsViewValidForIndex(RectTransform rectTransform, int index);
        /// <summary>
        /// Binds an existing view to the model at the index.
        /// </summary>
        public abstract void UpdateViewWithModel(RectTransform rectTransform, int index);
    }
}
