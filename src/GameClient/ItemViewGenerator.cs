using GameClient;
using UnityEngine;

namespace GameClient
{
    public abstract class ItemViewGenerator : MonoBehaviour, IItemViewGenerator
    {
        /// <summary>
        /// Determines if a backing data entry is applicable to this model.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public abstract bool IsItemMatchForGameObject(object item, GameObject gameObjectInstance);

        public abstract void DisposeItemView(GameObject itemView);

        // This cannot be static, since overriding a static method breaks inheritance rules in the C# spec.
        public abstract GameObject GetPrefabForItem(object item);

        public abstract GameObject GetOrCreateItemView(object item, GameObject parent = null);

        protected virtual GameObject InstantiateItemView(GameObject prefab, GameObject parent)
        {
            GameObject gobj = GameObject.Instantiate(prefab, parent != null ? parent.transform : null, false);
            // The copy takes the prefab's name, without the "(Clone)" suffix Unity would add.
            gobj.name = prefab.name;
            gobj.SetActive(true);

            // This component stores a reference to the instantiated prefab
            GeneratedItemView createdItemView = gobj.GetOrAddComponent<GeneratedItemView>();
            createdItemView.prefab = prefab;
            return gobj;
        }
    }
}
