using System;
using UnityEngine;

namespace Turbine.Unity
{
    /// <summary>
    /// Looks components up directly on the game object, every time.
    /// </summary>
    public class ComponentLookup : IComponentLookup
    {
        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        public static ComponentLookup Instance { get; } = new ComponentLookup();

        public virtual Component GetComponent(GameObject gameObject, Type componentType)
        {
            return gameObject.GetComponent(componentType);
        }

        public virtual Component[] GetComponents(GameObject gameObject, Type componentType)
        {
            return gameObject.GetComponents(componentType);
        }
    }
}
