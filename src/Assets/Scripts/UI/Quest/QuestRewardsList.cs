/*
 * Keeps one child entry per quest reward under this transform, reusing earlier children as a pool.
 * Assigning QuestRewardList first instantiates any missing children. It then binds and activates
 * the first N children, and deactivates every child after them.
 */
using UnityEngine;
using System.Collections.Generic;
using Turbine.Bindings;
using GameShared;
using System;
using System.Linq;
using GameClient;

namespace Assets.Scripts.UI.Quest
{
    class QuestRewardsList : MonoBehaviour
    {
        public GameObject rewardsListEntryPrefab;
        public List<ItemQuantity> questRewardList = new List<ItemQuantity>();
        public List<ItemQuantity> QuestRewardList
        {
            get
            {
                return questRewardList;
            }
            set
            {
                questRewardList = value;

                CreateEntries();

                int nextEntryToUpdate = ConfigureEntries();

                DisableEntries(nextEntryToUpdate);
            }
        }

        /// <summary>
        /// Counts entries created so far and only grows, so a shorter list hides surplus children
        /// instead of destroying them.
        /// </summary>
        private int createdEntries = 0;

        private void CreateEntries()
        {
            while (createdEntries < QuestRewardList.Count)
            {
                GameObject rewardListEntry = GameObject.Instantiate(rewardsListEntryPrefab);
                rewardListEntry.transform.SetParent(this.transform, false);
                rewardListEntry.name = string.Format("{0}{1}", rewardsListEntryPrefab.name, createdEntries);
                createdEntries++;
            }
        }

        int ConfigureEntries()
        {
            int entryIndex;
            for (entryIndex = 0; entryIndex < QuestRewardList.Count; entryIndex++)
            {
                // Assumes child order matches creation order, so child i shows reward i.
                GameObject questRewardEntry = this.transform.GetChild(entryIndex).gameObject;
                var bindings = questRewardEntry.GetComponent<Turbine.Unity.Bindings.Bindings>();
                bindings.DataContext = QuestRewardList[entryIndex];
                questRewardEntry.SetActive(true);
            }

            // Equals the reward count, which is also the index of the first child to hide.
            return entryIndex;
        }

        void DisableEntries(int entryCount)
        {
            // Example: rewards go from 3 to 1, so child 0 is rebound, then children 1 and 2 are
            // deactivated; with 3 rewards again they are reactivated.
            for (int childCount = this.transform.childCount; entryCount < childCount; entryCount++)
            {
                this.transform.GetChild(entryCount).gameObject.SetActive(false);
            }
        }
    }
}
