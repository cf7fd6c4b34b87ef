/*
 * Creates count copies of the entry prefab as children at Awake, giving the ranking list a fixed
 * set of rows named by prefab name plus index.
 */
using System;
using Turbine.Unity.Bindings;
using Turbine.Logging;
using Turbine.Unity;
using GameShared;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Profile
{
    class RankingList : MonoBehaviour
    {
        // Assign in editor
        public GameObject rankingListEntryPrefab;
        public int count = 25;

        public void Awake()
        {
            for (var i = 0; i < count; ++i)
            {
                var rankingListEntry = Instantiate(rankingListEntryPrefab);
                // Passing false keeps the prefab's local layout under this parent instead of its
                // world position.
                rankingListEntry.transform.SetParent(transform, false);
                rankingListEntry.name = String.Format("{0}{1}", rankingListEntryPrefab.name, i);
            }
        }
    }
}
