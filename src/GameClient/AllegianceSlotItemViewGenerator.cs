using GameClient.Allegiance;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Manages the creation of the gameobjects that will contain the AllegianceView component.
    /// Since slots vary by prefab these items are explicitly connected via the Unity inspector
    /// </summary>
    public class AllegianceSlotItemViewGenerator : EnumItemViewGenerator<SlotType>
    {
        /// <summary>
        /// Serializable type to map slotype to prefab
        /// </summary>
        [System.Serializable]
        public class SlotTypePrefabData
        {
            public SlotType slot;
            public GameObject prefab;
        }

        /// <summary>
        /// List of the mapping of slot types to prefabs
        /// </summary>
        public SlotTypePrefabData[] prefabList;

        /// <summary>
        /// Returns the AllegianceSlot type given a AllegianceSlot object
        /// </summary>
        /// <param name="item">The AllegianceSlot object</param>
        /// <returns>returns the slot type from the AllegianceSlot object</returns>
        public override SlotType GetEnumValueForItem(object item)
        {
            // Non-slot items make slotItem null and throw on SlotType.
            AllegianceSlot slotItem = item as AllegianceSlot;
            return slotItem.SlotType;
        }

        /// <summary>
        /// Gets the prefab object used to create the gameobject that will hold a slot view
        /// </summary>
        /// <param name="enumValue">The slot type of the object</param>
        /// <returns>Returns a prefab that has already been set up to render the slot type specified</returns>
        protected override GameObject GetPrefabForEnumValue(SlotType enumValue)
        {
            // The first matching entry wins; types with no entry use defaultPrefab.
            for(int i = 0; i < prefabList.Length; ++i)
            {
                if(prefabList[i].slot.Equals(enumValue))
                {
                    return prefabList[i].prefab;
                }
            }

            return defaultPrefab;
        }

        /// <summary>
        /// Determins if the always gets prefab is the same as the one required for the AllegianceSlot object prop
        /// </summary>
        /// <param name="item">A AllegianceSlot object</param>
        /// <param name="gameObjectInstance">an already instantiated GameObject represnting the AllegianceSlot object</param>
        /// <returns>true if the object can be recycled, false if a new object needs to be instantiated</returns>
        public override bool IsItemMatchForGameObject(object item, GameObject gameObjectInstance)
        {
            // An instance is reused only when it came from the same prefab that this slot type
            // needs now.
            SlotType slotType = GetEnumValueForItem(item);
            GameObject prefabForItem = GetPrefabForEnumValue(slotType);
            GeneratedItemView generatedItemView = gameObjectInstance.GetComponent<GeneratedItemView>();
            // Assumes the instance carries a GeneratedItemView; without one this throws.
            if (generatedItemView.prefab == prefabForItem)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Since we need to create a specific prefab based on slot type we override the
        /// base prefab to point to the correct prefable
        /// </summary>
        /// <param name="item">Slot object</param>
        /// <returns>the prefab that has already laid tank the correct SlotType</returns>
        public override GameObject GetPrefabForItem(object item)
        {
            SlotType slotType = GetEnumValueForItem(item);
            return GetPrefabForEnumValue(slotType);
        }
    }
}
