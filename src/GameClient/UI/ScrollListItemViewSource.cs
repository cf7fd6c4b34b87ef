/*
 * Abstract contract a scroll list uses to size, create, update and release item views held in view
 * containers. Its events announce added and removed indexes and a replaced source list.
 */
using Turbine.Unity;

using UnityEngine;
using UnityEngine.Events;

namespace GameClient.UI
{
    public abstract class ScrollListItemViewSource: NotificationMonoBehaviour
    {
        [System.Serializable]
        public class ScrollListItemViewIndexEvent: UnityEvent<int> { }

        public UnityEvent OnAssignedNewSourceList = new UnityEvent();
        public ScrollListItemViewIndexEvent OnIndexAdded = new ScrollListItemViewIndexEvent();
        public ScrollListItemViewIndexEvent OnIndexRemoved = new ScrollListItemViewIndexEvent();

        public abstract int ItemCount
        {
            get;
        }

        public abstract float GetPrefabWidth(int index);

        public abstract float GetPrefabHeight(int index);

        /// <summary>
        /// Gives the container a view for the item at its index, under parent.
        /// </summary>
        public abstract void CreateOrUpdateItemViewForContainer(ScrollListViewHolder viewContainer, Transform parent);

        public abstract void ReturnItemView(ScrollListViewHolder viewContainer);
    }
}
