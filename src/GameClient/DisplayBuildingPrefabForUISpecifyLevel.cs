/*
 * Displays a building's preview at a separately bound Level rather than at the building's own
 * level. Awake initializes the Bindings component on this object, and OnEnable starts the fetch.
 * Setting Level or CurrentBuilding only raises notifications and does not reload. A change made
 * while the component is enabled therefore appears only at the next enable.
 */
using GameShared;
using System;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace GameClient
{
    public class DisplayBuildingPrefabForUISpecifyLevel : DisplayBuildingPrefabForUI
    {
        // This will only get or load the static data, doesn't represent real building model.
        private int level;
        public int Level
        {
            get{
                return level;
            }
            set
            { 
                SetProperty(ref level, value, "Level");
            }
        }

        // This holds real building model
        private BuildingModelEntry currentBuilding;
        public BuildingModelEntry CurrentBuilding
        {
            get{
                return currentBuilding;
            }
            set{ 
                SetProperty(ref currentBuilding, value, "CurrentBuilding");
            }
        }

        protected override Building GetBuildingStaticData()
        {
            if (CurrentBuilding != null)
            {
                return CurrentBuilding.BuildingStaticData;
            }

            return null;
        }

        private void Awake()
        {
            var bindings = GetComponent<Bindings>();
            if(bindings == null)
            {
                // Throws when the Bindings component is missing instead of leaving the display
                // unconfigured.
                throw new Exception("Error: DisplayBuildingPrefabForUI requires a bindings component");
            }
            bindings.Initialize();
        }

        private void OnEnable()
        {
            // CanLoadPrefab makes this a no-op while CurrentBuilding is still null.
            FetchAndDisplayPrefab();            
        }

        protected override int GetBuildingLevel()
        {
            return Level;
        }

        protected override bool CanLoadPrefab()
        {
            return CurrentBuilding != null;
        }
    }
}
