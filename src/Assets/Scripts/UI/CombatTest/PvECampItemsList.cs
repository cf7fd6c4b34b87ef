/*
 * Keeps one child object under this transform for each troop quantity, bound to that entry.
 * Setting ScrollEntries runs three steps in order. It creates prefab instances only when the list
 * is longer than any list seen before, binds and shows the first Count children, then hides the
 * rest so they can be reused. A null assignment is ignored and the previous list stays.
 */
using System.Collections.Generic;
using GameShared.Combat;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace Assets.Scripts.UI.CombatTest
{
    internal class PvECampItemsList : MonoBehaviour
    {
        public GameObject ScrollEntryPrefab;

        private int createdEntries;
        private List<TroopQuantity> m_entries = new List<TroopQuantity>();

        public List<TroopQuantity> ScrollEntries
        {
            get { return m_entries; }
            set
            {
                if (value == null)
                {
                    return;
                }

                m_entries = value;
                CreateEntries();
                int entryCount = ConfigureEntries();
                DisableEntries(entryCount);
            }
        }

        /// <summary>
        /// createdEntries counts instances made over the life of the object, so shorter lists never
        /// destroy anything. For example, after a list of 5 and then one of 3, five children still
        /// exist.
        /// </summary>
        private void CreateEntries()
        {
            while (createdEntries < ScrollEntries.Count)
            {
                GameObject scrollEntryObj = Instantiate(ScrollEntryPrefab);
                scrollEntryObj.transform.SetParent(this.transform, false);
                scrollEntryObj.name = string.Format("{0} {1}", ScrollEntryPrefab.name, createdEntries);
                createdEntries++;
            }
        }

        /// <summary>
        /// Assumes child i is the i-th created entry, so any other child placed under this
        /// transform would be bound instead. Returns Count, which marks where hiding starts.
        /// </summary>
        private int ConfigureEntries()
        {
            int i = 0;
            for (; i < ScrollEntries.Count; i++)
            {
                GameObject entryObj = transform.GetChild(i).gameObject;
                Turbine.Unity.Bindings.Bindings bindings = entryObj.GetComponent<Turbine.Unity.Bindings.Bindings>();
                bindings.DataContext = ScrollEntries[i];
                entryObj.SetActive(true);
            }

            return i;
        }

        /// <summary>
        /// Continuing the example above, entryCount 3 and childCount 5 hide children 3 and 4.
        /// </summary>
        private void DisableEntries(int entryCount)
        {
            for (int totalEntries = transform.childCount; entryCount < totalEntries; entryCount++)
            {
                transform.GetChild(entryCount).gameObject.SetActive(false);
            }
        }
    }
}
