/*
 * Displays the level-1 preview prefab of a building that could be built. Setting BuildingData to a
 * non-null value starts the fetch. The base class drops the loaded prefab if the data's DID has
 * changed by the time it arrives.
 */
using GameShared;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public class DisplayBuildingPrefabForPotentialBuildingUI : DisplayBuildingPrefabForUI
    {
        private Building buildingData;
        public Building BuildingData
        {
            get
            {
                return buildingData;
            }
            set
            {
                SetProperty(ref buildingData, value, "BuildingData");
                if (BuildingData == null)
                {
                    return;
                }
                FetchAndDisplayPrefab();
            }
        }

        protected override int GetBuildingLevel()
        {
            // The building is only a candidate, so its first level is shown.
            return 1;
        }

        protected override Building GetBuildingStaticData()
        {
            return buildingData;

        }

        protected override bool CanLoadPrefab()
        {
            return BuildingData != null;
        }
    }
}
