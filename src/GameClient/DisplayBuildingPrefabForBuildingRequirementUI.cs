/*
 * Shows the preview prefab for a building requirement. Assigning a non-null requirement starts the
 * base-class fetch. The level comes from the requirement when it is a building-level requirement
 * and is 1 otherwise.
 */
using GameShared;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public class DisplayBuildingPrefabForBuildingRequirementUI : DisplayBuildingPrefabForUI
    {
        private BuildingRequirementEntry currentBuildingRequirement;
        public BuildingRequirementEntry CurrentBuildingRequirement
        {
            get{
                return currentBuildingRequirement;
            }
            set{ 
                // The change notification is raised under the name "CurrentBuilding".
                SetProperty(ref currentBuildingRequirement, value, "CurrentBuilding");
                if(value == null)
                {
                    return;
                }
                // The result of SetProperty is not checked, so assigning the same requirement
                // again refetches.
                FetchAndDisplayPrefab();
            }
        }

        protected override int GetBuildingLevel()
        {
            var blr = CurrentBuildingRequirement as BuildingLevelRequirementEntry;
            if (blr == null)
            {
                // Requirements that are not level requirements show the first-level preview.
                return 1;
            }
            return blr.BuildingReq.TargetLevel;
        }

        protected override Building GetBuildingStaticData()
        {
            return CurrentBuildingRequirement.BuildingStaticData;
        }

        protected override bool CanLoadPrefab()
        {
            return CurrentBuildingRequirement != null;
        }
    }
}
