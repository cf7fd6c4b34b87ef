/*
 * Creates count stamp entries from the prefab as children at Awake; with the default of 12 they
 * are named by prefab name plus 0 through 11.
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
    class StampList : MonoBehaviour
    {
        // Assign in editor
        public GameObject stampListEntryPrefab;
        public int count = 12;

        public void Awake() {
            for (var i = 0; i < count; ++i)
            {
                var stampListEntry = Instantiate(stampListEntryPrefab);
                // Passing false keeps each entry's prefab-local layout under this parent.
                stampListEntry.transform.SetParent(transform, false);
                stampListEntry.name = String.Format("{0}{1}", stampListEntryPrefab.name, i);
            }
        }
    }
}
