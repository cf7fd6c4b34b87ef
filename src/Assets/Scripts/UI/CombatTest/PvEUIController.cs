/*
 * Builds a clickable list of PvE camp names from the static camp table and passes the chosen camp
 * into the shared model and then into the main test UI. Update calls Initialize every frame, but
 * the initialized flag lets only the first successful call do the work. A missing inspector link
 * throws before the flag is set, so it throws again on each frame. Clicking a name stores that
 * camp and its Levels[1] troops in Model. Accepting hands those troops to MainController as the
 * defender preset and hides this panel.
 */
using System;
using GameShared;
using GameShared.Combat;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.CombatTest
{
    /// <summary>
    /// UI controller for the PvE Card UI
    /// </summary>
    internal class PvEUIController : MonoBehaviour
    {
        public GameObject ScrollEntryPrefab;
        public Transform CampNamesScrollListContent;
        public PvEUIModel Model;
        public CombatTestSceneMainUI MainController;

        private PvECampTable campTable;
        private bool initialized;

        /// <summary>
        /// Re-entry guard: entries are created once, so a second call would otherwise add duplicate
        /// rows and listeners.
        /// </summary>
        public void Initialize()
        {
            if (initialized)
            {
                return;
            }
            // just some sanity checks
            if (null == ScrollEntryPrefab)
            {
                throw new Exception("Error: must connect a prefab to create scroll entries.");
            }
            if (null == CampNamesScrollListContent)
            {
                throw new Exception("Error: must connect scroll view content game object.");
            }
            if (null == MainController)
            {
                throw new Exception("Error: must connect to main UI script.");
            }

            // KVP<PvECampID, PvECampDesc>.
            campTable = StaticDataProvider.Get<PvECampTable>();

            int createdEntries = 0;
            // One entry per key, named with a running index, e.g. "Prefab 0", "Prefab 1". The
            // first Text and Button found in each instance are used.
            foreach (long campID in campTable.Objects.Keys)
            {
                // create scroll entries here.
                GameObject scrollEntryObj = UnityEngine.Object.Instantiate(ScrollEntryPrefab);
                scrollEntryObj.transform.SetParent(CampNamesScrollListContent.transform, false);
                scrollEntryObj.name = string.Format("{0} {1}", ScrollEntryPrefab.name, createdEntries);

                // name.
                Text name = scrollEntryObj.GetComponentInChildren<Text>();
                name.text = campTable.Objects[campID].DID.Name;

                // set the click action for each entry.
                long myId = campID;
                Button button = scrollEntryObj.GetComponentInChildren<Button>();
                button.onClick.AddListener(
                    () =>
                    {
                        CampNameClicked(myId);
                    }
                );

                createdEntries++;
            }

            initialized = true;
        }

        /// <summary>
        /// Makes initialization lazy. It happens on the first frame after the links and the static
        /// data are in place.
        /// </summary>
        public void Update()
        {
            Initialize();
        }
        
        /// <summary>
        /// Update the model's TroopQuantities from the camp's level 1 troops.
        /// </summary>
        public void CampNameClicked(long campID)
        {
            Model.SelectedCampID = campTable.Objects[campID].DID;
            // The model's troop list is replaced, so bindings on TroopQuantities see the change.
            Model.TroopQuantities = campTable.Objects[campID].Levels[1];
        }

        public void AcceptSelectionClicked()
        {
            // Precondition: a camp name must have been clicked first so SelectedCampID refers to
            // an entry in the table.
            MainController.ApplyDefenderTroopPreset(campTable.Objects[Model.SelectedCampID.ID].Levels[1]);
            gameObject.SetActive(false);
        }
    }
}
