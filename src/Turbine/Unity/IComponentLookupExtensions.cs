/*
 * Typed wrappers: each passes typeof(T) to the untyped lookup and casts the result with as, giving
 * null when nothing matches.
 */
using UnityEngine;

namespace Turbine.Unity
{
    /// <summary>
    /// Typed lookups over <see cref="IComponentLookup"/>.
    /// </summary>
    public static class IComponentLookupExtensions
    {
        public static T GetComponent<T>(this IComponentLookup componentLookup, GameObject gameObject) where T : Component
        {
            return componentLookup.GetComponent(gameObject, typeof(T)) as T;
        }

        public static T GetComponent<T>(this IComponentLookup componentLookup, Component component) where T : Component
        {
            // Looks up on the component's own game object.
            return componentLookup.GetComponent(component.gameObject, typeof(T)) as T;
        }
    }
}
