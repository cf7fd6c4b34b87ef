/*
 * Wraps the direct lookups of ComponentLookup with two dictionaries, one for single components and
 * one for arrays, each keyed by the pair of game object and component type. The first request for
 * a pair calls the base lookup and stores whatever it returns. Later requests get the stored value
 * until ClearCache empties both dictionaries, so components added or removed in between go unseen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Turbine.Unity
{
    /// <summary>
    /// Remembers each lookup until <see cref="ClearCache"/> is called, so a pass over a hierarchy
    /// asks each game object for each component type once.
    /// </summary>
    public class CachingComponentLookup : ComponentLookup
    {
        private readonly Dictionary<KeyValuePair<GameObject, Type>, Component> components = new Dictionary<KeyValuePair<GameObject, Type>, Component>();
        private readonly Dictionary<KeyValuePair<GameObject, Type>, Component[]> componentArrays = new Dictionary<KeyValuePair<GameObject, Type>, Component[]>();

        public override Component GetComponent(GameObject gameObject, Type componentType)
        {
            var key = new KeyValuePair<GameObject, Type>(gameObject, componentType);
            Component component;
            // A null result is stored too, so a game object that lacks the component is not
            // searched again.
            if (!components.TryGetValue(key, out component))
            {
                component = base.GetComponent(gameObject, componentType);
                components[key] = component;
            }

            return component;
        }

        public override Component[] GetComponents(GameObject gameObject, Type componentType)
        {
            var key = new KeyValuePair<GameObject, Type>(gameObject, componentType);
            Component[] result;
            if (!componentArrays.TryGetValue(key, out result))
            {
                result = base.GetComponents(gameObject, componentType);
                // Every later caller for this pair receives this same array instance.
                componentArrays[key] = result;
            }

            return result;
        }

        /// <summary>
        /// Forgets every remembered lookup.
        /// </summary>
        public void ClearCache()
        {
            components.Clear();
            componentArrays.Clear();
        }
    }
}
