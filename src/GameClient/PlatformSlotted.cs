namespace GameClient
{
    using Assets.Scripts.Services.City;
    using System;
    using System.ComponentModel;
    using Turbine;
    using Turbine.Threading;
    using Turbine.Unity;
    using UnityEngine;
    using GameShared;

    /// <summary>
    /// Component on a building Grid that represents a platform, represented on
    /// the grid as "-" in a scene view grid layout.  Inheritance of PlatformBase
    /// gives access to the wrapper for this platforms data ModelEntry.
    /// 
    /// This is a building platform that is not a tile
    /// </summary>
    public class PlatformSlotted : PlatformBase
    {
        [SerializeField]
        private int platformID;
        [SerializeField]
        private PlatformLocation platformLocation = PlatformLocation.buildingExternal;


        public int PlatformID
        {
            get { return platformID; }
        }

        // Called when the building Component is created in the scene
        public override void Start()
        {
            // The platform type comes from the enum's name, so renaming a member changes the
            // DataID.
            this.PlatformType = GameShared.DataID.GetOrCreate(platformLocation.ToString());
            // platformID selects the slot's building entry; it must be set before base.Start uses
            // BuildingEntry.
            this.BuildingEntry = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetOrCreateBuildingEntryFromSlot(this.platformID);

            base.Start();
        }
        public enum PlatformLocation
        {
            buildingInternal = 0,
            buildingExternal = 1
        }
    }
}
