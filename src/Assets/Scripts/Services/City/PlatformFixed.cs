/*
 * Platform bound to one named building instead of a slot. At start, the serialized building name
 * becomes a DataID, which selects the platform type from the static building table and fetches or
 * creates the building's entry before base setup. CanBuildOrUpgrade is recomputed now and on every
 * building model update: true for an existing building, otherwise true only when every listed
 * prerequisite building has reached its required level.
 */
namespace Assets.Scripts.Services.City
{
    using System;
    using UnityEngine;
    using Turbine;
    using GameShared;
    using GameClient;
    using BuildingServiceClient;
    using Turbine.Threading.Tasks;
    using Turbine.Logging;

    /// <summary>
    /// Component on a building Grid that represents a platform, represented on
    /// the grid as "-" in a scene view grid layout.  Inheritance of PlatformBase
    /// gives access to the wrapper for this platforms data ModelEntry.
    /// 
    /// This is a building platform that is not a tile
    /// </summary>
    public class PlatformFixed : PlatformBase
    {
        [SerializeField]
        private string buildingName = String.Empty;
        private GameShared.DataID buildingDID;
        private bool canBuildOrUpgrade;

        public string BuildingName
        {
            get { return buildingName; }
        }

        public bool CanBuildOrUpgrade
        {
            get
            {
                return canBuildOrUpgrade;
            }
            protected set
            {
                SetProperty(ref canBuildOrUpgrade, value, "CanBuildOrUpgrade");
            }
        }
        // Called when the building Component is created in the scene
        public override void Start()
        {
            // Order matters: BuildingEntry must be assigned before base.Start, which dereferences
            // it.
            buildingDID = DataID.GetOrCreate(buildingName);
            BuildingTable buildingTable = StaticDataProvider.Get<BuildingTable>();
            Building building = buildingTable.Get((long)buildingDID);
            this.PlatformType = building.PlatformType;
            this.BuildingEntry = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetOrCreateBuildingEntryFromDataID(buildingDID);

            // The handler is removed again in OnDestroy, after the base class has detached its own
            // handlers.
            GameClient.BuildingModel.Current.BuildingModelUpdated += UpdateMissionRequirements;

            UpdateMissionRequirements();

            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (Turbine.ServiceProvider.Current == null)
                return;

            GameClient.BuildingModel.Current.BuildingModelUpdated -= UpdateMissionRequirements;
        }

        /// <summary>
        /// An occupied platform always counts as buildable or upgradeable; only an empty one checks
        /// prerequisites.
        /// </summary>
        private void UpdateMissionRequirements()
        {
            if (!this.BuildingEntry.IsEmpty)
            {
                CanBuildOrUpgrade = true;
                return;
            }
            
            CanBuildOrUpgrade = DoesMeetRequirements();
        }

        /// <summary>
        /// Fails as soon as a prerequisite has no building entry or is too low. For example,
        /// TargetLevel 3 against a highest level of 2 returns false. An empty requirement list
        /// returns true.
        /// </summary>
        private bool DoesMeetRequirements()
        {
            var buildingTable = StaticDataProvider.Get<BuildingTable>();
            var building = buildingTable.Get((long)this.buildingDID);
            var buildingModel = ServiceProvider.Current.GetRequiredService<BuildingModel>();
            
            for (int i = 0; i < building.BuildingRequirements.Count; i++)
            {
                // Only the first requirement of each group is checked.
                BuildingRequirement br = building.BuildingRequirements[i][0];
                var otherModel = buildingModel.GetHighestLevelModelEntryForBuildingDID(br.Building);
                if (otherModel == null)
                {
                    return false;
                }

                if (br.TargetLevel > otherModel.Level)
                {
                    return false;
                }
            }
            return true;
        }



    }
}
