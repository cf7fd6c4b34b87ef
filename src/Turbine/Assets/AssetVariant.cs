/*
 * Holds one asset variant: property overrides grouped by component name and index, linked to a
 * filter through the filter's id string. The overrides live in a dictionary inside a serializable
 * container. Serialize flattens the dictionary into three lists: the keys, a count for each key,
 * and all properties in one list. Deserialize slices the combined list by those counts to rebuild
 * the dictionary. GetComponentOverrides returns the live list for a component and creates an empty
 * one on first access, so callers edit overrides in place.
 */
using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;
using UnityEngine;

namespace Turbine.Assets
{
    [System.Serializable]
    public class AssetVariant
    {
        /// <summary>
        /// Dictionary key for a component. Equality needs both Name and Index to match, so "Light"
        /// at index 0 and "Light" at index 1 are separate entries.
        /// </summary>
        [System.Serializable]
        private class ComponentId
        {
            [SerializeField]
            private string name;
            [SerializeField]
            private int index;

            public string Name
            {
                get
                {
                    return name;
                }
                private set
                {
                    if (name == value)
                    {
                        return;
                    }

                    name = value;
                }
            }

            public int Index
            {
                get
                {
                    return index;
                }
                private set
                {
                    if (index == value)
                    {
                        return;
                    }

                    index = value;
                }
            }

            public ComponentId(string name, int index)
            {
                Name = name;
                Index = index;
            }

            public override bool Equals(object obj)
            {
                ComponentId other = obj as ComponentId;
                return other != null && string.Equals(Name, other.Name) && Index == other.Index;
            }

            public override int GetHashCode()
            {
                // Equal keys have equal names and indices, so they always give the same XOR, as
                // dictionary lookup requires.
                return Name.GetHashCode() ^ Index.GetHashCode();
            }

            public override string ToString()
            {
                // Formats as, for example, "Renderer[1]".
                return string.Format("{0}[{1}]", Name, Index);
            }
        }

        /// <summary>
        /// Stores the dictionary as parallel lists, because a dictionary of lists cannot be
        /// serialized directly in this form.
        /// </summary>
        [System.Serializable]
        private class ComponentPropertiesDictionaryContainer :
            DictionaryContainer<ComponentId, List<SerializableProperty>>
        {
            [SerializeField]
            private List<int> serializedPropertyCounts;
            [SerializeField]
            private List<SerializableProperty> serializedCombinedValues;

            /// <summary>
            /// Keys and counts come from enumerating the same dictionary, so they line up by
            /// position. Example: A with 2 properties, B with 0 and C with 1 give counts [2,0,1]
            /// and combined [a1,a2,c1].
            /// </summary>
            protected override void Serialize()
            {
                SerializedKeys = Dictionary.Keys.ToList();

                serializedCombinedValues = new List<SerializableProperty>();
                serializedPropertyCounts = new List<int>();

                foreach (var componentPair in Dictionary)
                {
                    serializedPropertyCounts.Add(componentPair.Value.Count);
                    serializedCombinedValues.AddRange(componentPair.Value);
                }
            }

            protected override void Deserialize()
            {
                // If any list is missing, for instance because it was never serialized, the
                // current dictionary is left untouched.
                if (SerializedKeys == null ||
                    serializedPropertyCounts == null ||
                    serializedCombinedValues == null)
                {
                    return;
                }

                int propertyCount = serializedPropertyCounts.Sum();
                // Rejecting a mismatch keeps GetRange from reading past the end of the combined
                // list; the dictionary then stays as it was.
                if (propertyCount != serializedCombinedValues.Count)
                {
                    Debug.LogError(
                        string.Format(
                            "Asset Variant serialization error. The number of properties does not match the number required.",
                            serializedCombinedValues.Count,
                            propertyCount));
                    return;
                }

                // Traced with counts [2,0,1]: A gets items 0 and 1, B gets an empty range, and C
                // gets item 2. The counts list needs an entry for every key.
                Dictionary.Clear();
                int index = 0;
                for (int componentIndex = 0; componentIndex < SerializedKeys.Count; ++componentIndex)
                {
                    int count = serializedPropertyCounts[componentIndex];
                    var propertyRange = serializedCombinedValues.GetRange(index, count);
                    index += count;

                    Dictionary.Add(SerializedKeys[componentIndex], propertyRange);
                }
            }
        }

        [SerializeField]
        private string assetVariantFilterId;
        [SerializeField]
        private ComponentPropertiesDictionaryContainer componentDictionaryContainer =
            new ComponentPropertiesDictionaryContainer();

        public string AssetVariantFilterId
        {
            get
            {
                return assetVariantFilterId;
            }
            private set
            {
                if (assetVariantFilterId == value)
                {
                    return;
                }

                assetVariantFilterId = value;
            }
        }

        /// <summary>
        /// Counts every stored property across all components. Empty lists add nothing, so
        /// components created by GetComponentOverrides but never filled are not counted.
        /// </summary>
        public int OverrideCount
        {
            get
            {
                return
                    ComponentProperties
                    .SelectMany(cp => cp.Value)
                    .Count();
            }
        }

        private IDictionary<ComponentId, List<SerializableProperty>> ComponentProperties
        {
            get
            {
                return componentDictionaryContainer.Dictionary;
            }
        }

        public AssetVariant(AssetVariantFilter assetVariantFilter)
        {
            Guard.Argument.IsNotNull(assetVariantFilter, "assetVariantFilter");

            // Only the id string is kept, not the filter object.
            AssetVariantFilterId = assetVariantFilter.Id.ToString();
        }

        /// <summary>
        /// The copy reuses the ComponentId keys but gets new lists of cloned properties, so editing
        /// its overrides leaves this variant unchanged. The copy's filter id comes from the
        /// argument.
        /// </summary>
        public AssetVariant CreateCopy(AssetVariantFilter assetVariantFilter)
        {
            Guard.Argument.IsNotNull(assetVariantFilter, "assetVariantFilter");

            AssetVariant copy = new AssetVariant(assetVariantFilter);
            foreach (var pair in ComponentProperties)
            {
                var key = pair.Key;
                var value = pair.Value.Select(property => property.Clone());
                copy.ComponentProperties.Add(key, value.ToList());
            }

            return copy;
        }

        /// <summary>
        /// Even a plain lookup adds an empty entry for an unknown component. The returned list is
        /// the stored one, so changes to it persist.
        /// </summary>
        public IList<SerializableProperty> GetComponentOverrides(string componentName, int index = 0)
        {
            ComponentId componentId = new ComponentId(componentName, index);
            List<SerializableProperty> overrides;
            if (!ComponentProperties.TryGetValue(componentId, out overrides))
            {
                overrides = new List<SerializableProperty>();
                ComponentProperties.Add(componentId, overrides);
            }

            return overrides;
        }
    }
}
