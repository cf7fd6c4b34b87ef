/*
 * Extension methods on GameObject. Two of them walk the transform hierarchy depth-first, applying
 * a layer or an active state to the object and to every descendant. The third returns an existing
 * component or adds a new one.
 */
using UnityEngine;

namespace GameClient
{
    public static class GameObjectExtensions
    {
        public static void SetLayerRecursively(this GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform child in obj.transform)
            {
                child.gameObject.SetLayerRecursively(layer);
            }
        }

        public static void SetActiveRecursive(this GameObject obj, bool active)
        {
            obj.SetActive(active);
            foreach (Transform child in obj.transform)
            {
                child.gameObject.SetActiveRecursive(active);
            }
        }

        public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
        {
            T component = obj.GetComponent<T>();
            // Unity's overloaded == also treats a destroyed component as null, so a new component
            // is added in that case too.
            if (component == null)
            {
                component = obj.AddComponent<T>();
            }
            return component;
        }
    }
}
