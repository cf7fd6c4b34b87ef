using System.Collections.Generic;
using Turbine.Logging;
using UnityEngine;

namespace GameClient
{
    // TEnum defines enum type that will be used to create prefabs for this generator
    public abstract class EnumItemViewGenerator<TEnum> : ItemViewGenerator
    {
        /* This generator pools disposed item views per enum value and instantiates the prefab for an enum value
         * when no pooled item view is available.
         * There are two dictionaries, one for pools and one tracking the enum value of each generated object.*/
        public GameObject defaultPrefab;     // Default prefab to be used if a prefab is not found in the dictionary for the gameobject's owner

        /// <summary>
        /// Created in Start, so DisposeItemView must not be called before Start has run.
        /// </summary>
        private GameObject unusedObjects; // these are the disposed items

        protected virtual void Start()
        {
            unusedObjects = new GameObject();
            unusedObjects.transform.SetParent(transform);
            unusedObjects.name = "Unused Items";
        }

        public override void DisposeItemView(GameObject gobj)
        {
            // This reparents the given gameobject to the unused objects.  
            gobj.transform.SetParent(unusedObjects.transform);
            // Disposed views are kept inactive under "Unused Items" until reused.
            gobj.SetActive(false);

            // Record in the dictionary for player type, we will use the instanceid
            if (prefabTypeDict.ContainsKey(gobj.GetInstanceID()))
            {
                TEnum playerType = prefabTypeDict[gobj.GetInstanceID()];
                // If the queue doesn't exist, create it
                if (!itemViewPool.ContainsKey(playerType))
                {
                    itemViewPool.Add(playerType, new Queue<GameObject>());
                }
                // This enqueues the gameobject
                itemViewPool[playerType].Enqueue(gobj);

            }
            else
            {
                LogManager.GetLogger<EnumItemViewGenerator<TEnum>>().Error("Failed to get type of item view being disposed");
            }
        }

        /// <summary>
        /// This method returns a generated item which has been put in the pool of items. If the target item
        /// does not exist in the pool, it will instantiate one from the associated prefab.
        /// </summary>
        /// <param name="item">The item data used to create the View</param>
        /// <returns>A GameObject to be much with other data items</returns>
        public override GameObject GetOrCreateItemView(object item, GameObject parent = null)
        {
            // This avoids instantiating from an unnecessary cache when we don't need a stash of each template.
            TEnum enumValue = GetEnumValueForItem(item);
            // A pooled view is reactivated by GetItemViewForSlot before it is returned.
            GameObject obj = GetItemViewForSlot(enumValue);

            if (obj == null)
            {
                // An instantiated GameObject did not exist, so instantiate one.
                obj = InstantiateItemViewForSlot(enumValue, parent);
                // Instance IDs are unique per live object, so pooled views keep their enum value
                // when reused.
                prefabTypeDict[obj.GetInstanceID()] = enumValue;     // This dictionary uses the InstanceID to track what player type this was applied to
            }
            else
            {
                // Simple reparent
                obj.transform.SetParent(parent != null ? parent.transform : null);
            }
            return obj;
        }

        protected virtual GameObject GetItemViewForSlot(TEnum enumValue)
        {
            // Look up the object in the pool for this enum value. If a pooled object
            // is available, reactivate and return it. If it is not, return null.

            if (itemViewPool.ContainsKey(enumValue))
            {
                Queue<GameObject> objList = itemViewPool[enumValue];

                // if there are items in the queue
                if (objList.Count > 0)
                {
                    // fetch the next object in the queue
                    GameObject gobj = objList.Dequeue();

                    // Set them active
                    gobj.SetActive(true);
                    return gobj;
                }
                else
                {
                    // No more items exist in a queue
                    return null;
                }
            }
            else
            {
                // Return null if there are no objects to get.
                return null;
            }
        }

        protected virtual GameObject InstantiateItemViewForSlot(TEnum enumValue, GameObject parent)
        {
            GameObject prefab = GetPrefabForEnumValue(enumValue);
            return InstantiateItemView(prefab, parent);
        }

        public override bool IsItemMatchForGameObject(object item, GameObject gameObjectInstance)
        {
            TEnum enumValue = GetEnumValueForItem(item);
            GameObject prefab = GetPrefabForEnumValue(enumValue);

            GeneratedItemView genScript = gameObjectInstance.GetComponent<GeneratedItemView>();
            // Matching compares prefabs, so two enum values that share a prefab match each other's
            // views.
            if (genScript.prefab == prefab)
            {
                return true;
            }
            return false;
        }

        private Dictionary<int, TEnum> prefabTypeDict = new Dictionary<int, TEnum>();   // This dictionary stores which associated enum value was applied to the game object.
        private Dictionary<TEnum, Queue<GameObject>> itemViewPool = new Dictionary<TEnum, Queue<GameObject>>();

        public abstract TEnum GetEnumValueForItem(object item);

        /// <summary>
        /// A method used to access an enumerated GameObject. GameObjects are mapped to the Dictionary using an object, Enumerated 
        /// for type safety. The use of an enumerated type is a guarentee that only expected GameObjects will be fetched for different
        /// items that may be spawned in. It's not guarenteed that the particular enum is mapped to a prefab, so sufficient null checking should be performed.
        /// </summary>
        /// <param name="enumValue">An TEnum type to access</param>
        /// <returns></returns>
        protected abstract GameObject GetPrefabForEnumValue(TEnum enumValue);
    }
}
