/*
 * Builds the level-by-level stats table shown for one building and locks city camera control while
 * the panel is enabled. Awake creates one BuildingPropertyEntry for each level from 1 up to the
 * MaxBuildingLevel game constant, so it must run before FocusBuilding is assigned. Setting a
 * non-null FocusBuilding through Initialize clears Headers and refills it, then has every row
 * rebuild its cells. Headers and cells are added in the same column order: unlocks, then property
 * modifiers, then capacity.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;

using GameShared;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameClient;
using GameClient.UI;




    public class BuildingPropertyManager : NotificationMonoBehaviour, IInitializable
    {
        /// <summary>
        /// The same reason string is passed when locking in OnEnable and when unlocking in
        /// OnDisable, so the two calls pair up.
        /// </summary>
        private static readonly string CameraLockReason = "BuildingPropertyManagerIsUp";

        private BuildingModelEntry focusBuilding;

        public BuildingModelEntry FocusBuilding
        {
            get { return focusBuilding; }
            // Assigning null neither clears nor refreshes anything, so the previous table stays as
            // it was.
            set { SetProperty(ref focusBuilding, value, "FocusBuilding"); if (FocusBuilding != null) { headers.Clear(); UpdateProperties(); } }
        }

        private NotifyList<BuildingPropertyEntry> properties;
        public NotifyList<BuildingPropertyEntry> Properties
        {
            get { return properties; }
            set { SetProperty(ref properties, value, "Properties"); }
        }

        private NotifyList<string> headers = new NotifyList<string>();
        public NotifyList<string> Headers
        {
            get { return headers; }
            set { SetProperty(ref headers, value, "Headers"); }
        }

        public void Initialize(object arg, object panelType)
        {
            // The direct cast throws if arg is a non-null object of a type other than
            // BuildingModelEntry.
            FocusBuilding = (BuildingModelEntry)arg;
        }

        public void Awake()
        {
            properties = new NotifyList<BuildingPropertyEntry>();
            // For example, a constant of 10 yields rows for levels 1 through 10.
            int maxBuildingLevel = (int)StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("MaxBuildingLevel")).Value;
            for (int i = 0; i < maxBuildingLevel; ++i)
            {
                properties.Add(new BuildingPropertyEntry(i + 1, this));
            }
        }

        void OnEnable()
        {
            var gCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
            gCamera.LockCameraControl(CameraLockReason, true);
        }

        void OnDisable()
        {
            var gCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
            gCamera.LockCameraControl(CameraLockReason, false);
        }

        private void UpdateProperties()
        {
            PropertyModderTable pmT = StaticDataProvider.Get<PropertyModderTable>();
            // This local PropertyModder holds the building's property modifiers and shadows the
            // rows field of the same name.
            PropertyModder properties = pmT.Get(FocusBuilding.BuildingDID);
            UpdateHeaders(properties);
            UpdateEntries(properties);
        }

        private void UpdateHeaders(PropertyModder propModder)
        {
            string classTrained = FocusBuilding.BuildingStaticData.TroopTypeTrained;
            DataID unlockStringProgression = FocusBuilding.BuildingStaticData.UnlockedStringsProgression;
            // A single UNLOCKS header is added whether the building has a training class, an
            // unlock-string progression, or both.
            if (!string.IsNullOrEmpty(classTrained) || unlockStringProgression != DataID.Invalid)
            {
                Headers.Add("UNLOCKS");
            }

            if (propModder == null || propModder.PropMods.Count == 0)
                return;

            for (int i = 0; i < propModder.PropMods.Count; ++i)
            {
                DataID propID = propModder.PropMods[i].Property;
                Headers.Add(StaticDataProvider.Get<PropertyTable>().Get(propID).Name);
            }

            // CAPACITY appears only when the building has a currency production progression, which
            // is the same check used in UpdateEntries.
            if (FocusBuilding.BuildingStaticData.CurrencyProductionByLevel != null && FocusBuilding.BuildingStaticData.CurrencyProductionByLevel.Progression != DataID.Invalid)
            {
                Headers.Add("CAPACITY");
            }
        }

        private void UpdateEntries(PropertyModder propModder)
        {
            string classTrained = FocusBuilding.BuildingStaticData.TroopTypeTrained;
            DataID unlockStringProgression = FocusBuilding.BuildingStaticData.UnlockedStringsProgression;

            for (int i = 0; i < Properties.Count; ++i)
            {
                Properties[i].SetProperties(propModder, unlockStringProgression, classTrained);
            }

            if (FocusBuilding.BuildingStaticData.CurrencyProductionByLevel != null && FocusBuilding.BuildingStaticData.CurrencyProductionByLevel.Progression != DataID.Invalid)
            {
                // Capacity is the per-level production value scaled by the harvest capacity hours
                // constant.
                int multiplier = (int)StaticDataProvider.Get<GameConstantTable>().Get(ReservedDataID.GameConstantHarvestCapacityHours).Value;
                // This loop runs after the SetProperties loop because SetProperties clears each
                // row's cells.
                for (int i = 0; i < Properties.Count; ++i)
                {
                    Properties[i].AddProgression(focusBuilding.BuildingStaticData.CurrencyProductionByLevel.Progression, multiplier);
                }
            }
        }
    
}
