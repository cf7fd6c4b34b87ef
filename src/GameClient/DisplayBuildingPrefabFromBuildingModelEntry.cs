/*
 * Displays the preview prefab for a built building's current level, taken from a
 * BuildingModelEntry. A fetch starts only when the CurrentBuilding setter reports an actual
 * change, so assigning the same entry again does not reload.
 */
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace GameClient
{
    public class DisplayBuildingPrefabFromBuildingModelEntry : DisplayBuildingPrefabForUI
    {

        // This holds real building model
        private BuildingModelEntry currentBuilding;
        public BuildingModelEntry CurrentBuilding
        {
            get{
                return currentBuilding;
            }
            set{
                if(SetProperty(ref currentBuilding, value, "CurrentBuilding"))
                {
                    FetchAndDisplayPrefab();
                }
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

        protected override int GetBuildingLevel()
        {
            if(CurrentBuilding != null)
            {
                return CurrentBuilding.Level;
            }
            // Level 0 is returned only when no building is set. CanLoadPrefab stops the fetch in
            // that case.
            return 0;
        }

        protected override bool CanLoadPrefab()
        {
            return CurrentBuilding != null;
        }
    }
}
