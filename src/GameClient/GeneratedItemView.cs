using UnityEngine;

namespace GameClient
{
    // This Monobehaviour class provides a link to the prefab that was used to spawn this
    // gameobject in the first place.
    public class GeneratedItemView : MonoBehaviour
    {
        /// <summary>
        /// Set by ItemViewGenerator.InstantiateItemView when the view is created.
        /// </summary>
        public GameObject prefab;
    }
}
