/*
 * Fills its own transform with count copies of a prefab when the component wakes, naming each copy
 * by the prefab name followed by its index.
 */
using UnityEngine;
using GameClient;

namespace Assets.Scripts.UI.Quest
{
    class QuestList : MonoBehaviour
    {
        public GameObject questListEntryPrefab;
        public int count = 4;

        // Use this for initialization
        public void Awake()
        {
            for (int i = 0; i < count; i++)
            {
                GameObject questListEntry = GameObject.Instantiate(questListEntryPrefab);
                // Passing false keeps the prefab's local layout under this parent.
                questListEntry.transform.SetParent(this.transform, false);
                questListEntry.name = string.Format("{0}{1}", questListEntryPrefab.name, i);
            }
        }
    }
}
