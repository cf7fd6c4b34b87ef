/*
 * At Awake, fills this object with count copies of the entry prefab, each kept at its local layout
 * and named as the prefab's name followed by its index.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Profile
{
    class AchievementList : MonoBehaviour
    {
        public GameObject achievementListEntryPrefab;

        public int count = 25;

        public void Awake()
        {
            for (int i = 0; i < count; ++i)
            {
                GameObject entry = GameObject.Instantiate(achievementListEntryPrefab);
                entry.transform.SetParent(this.transform, false);
                entry.name = string.Format("{0}{1}", achievementListEntryPrefab.name, i);
            }
        }
    }
}
