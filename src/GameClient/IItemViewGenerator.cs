using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Makes the view of each item a ListView shows, and takes it back when the item goes.
    /// </summary>
    public interface IItemViewGenerator
    {
        GameObject GetOrCreateItemView(object item, GameObject parent = null);

        void DisposeItemView(GameObject itemView);
    }
}
