/*
 * Level-up panel for the keep. It always works on the castle's building entry, which Awake fetches
 * regardless of the init argument. Initialize takes the keep's level and computes the power gained
 * since the previous level. It also builds a reward list of buildings that unlock at this level or
 * whose allowed count grows. Enabling the panel moves to the castle, selects its platform, and
 * focuses and locks the city camera; disabling the panel releases that lock.
 */
using GameShared;
using UnityEngine;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Collections;

public class KeepLevelUpPanelView : LevelUpPanelView, IInitializable
{
    private GameClient.BuildingModelEntry keepEntry;
    private NotifyList<KeepRewardBuilding> buildingRewards = new NotifyList<KeepRewardBuilding>();
    private static readonly string CameraLockReason = "KeepRewardIsUp";

    public GameClient.BuildingModelEntry KeepEntry
    {
        get { return keepEntry; }
        set { this.SetProperty(ref keepEntry, value, "KeepEntry"); }
    }

    public NotifyList<KeepRewardBuilding> BuildingRewards
    {
        get { return buildingRewards; }
        set { this.SetProperty(ref buildingRewards, value, "BuildingRewards"); }
    }

    public override void Initialize(object arg, object panelType)
    {
        base.Initialize(arg, panelType);

        // The level comes from the keep entry, not from the quest stored by base.Initialize.
        Level = KeepEntry.Level;
        var currentPower = KeepEntry.BuildingStaticData.GetProgressionValueForBuildingLevel<long>(KeepEntry.BuildingStaticData.Power, Level);
        var oldPower = KeepEntry.BuildingStaticData.GetProgressionValueForBuildingLevel<long>(KeepEntry.BuildingStaticData.Power, Level - 1);
        // For example, power 1200 at this level and 1000 at the previous one gives a PowerChange
        // of 200.
        PowerChange = currentPower - oldPower;

        // The list is cleared first so that reinitializing does not pile up old rewards.
        BuildingRewards.Clear();
        var buildingTable = StaticDataProvider.Get<BuildingTable>();
        foreach (Building bldg in buildingTable.Values)
        {
            // Buildings first unlocked at this level are inserted at the front, ahead of the count
            // increases. Their count is the per-level allowance, or 1 when there is no
            // progression.
            if (bldg.InitialRequiredCastleLevel == Level)
            {
                int count = 1;
                if (bldg.BuildingsPerCastleLevel != DataID.Invalid)
                {
                    count = (int)bldg.GetProgressionValueForBuildingLevel<long>(bldg.BuildingsPerCastleLevel, Level);
                }
                this.BuildingRewards.Insert(0, new KeepRewardBuilding(bldg, true, count.ToString()));
                // This skips the count-difference check, so a newly unlocked building is listed
                // only once.
                continue;
            }

            if (bldg.BuildingsPerCastleLevel != DataID.Invalid)
            {
                long thisLevel = bldg.GetProgressionValueForBuildingLevel<long>(bldg.BuildingsPerCastleLevel, Level);
                long lastLevel = bldg.GetProgressionValueForBuildingLevel<long>(bldg.BuildingsPerCastleLevel, Level - 1);
                // Other buildings are listed only when their allowed count changed, showing the
                // difference. For example, 3 allowed now and 2 before shows 1.
                if (thisLevel != lastLevel)
                {
                    long difference = thisLevel - lastLevel;
                    this.BuildingRewards.Add(new KeepRewardBuilding(bldg, false, string.Format("{0}", difference)));
                }
            }
        }
    }

    /// <summary>
    /// Row data for one reward: the building, whether it is newly unlocked, and the count already
    /// formatted as text.
    /// </summary>
    public class KeepRewardBuilding : NotificationObject
    {
        private Building buildingData;
        public KeepRewardBuilding(Building building, bool isNew, string cnt)
        {
            BuildingData = building;
            IsNewUnlock = isNew;
            Count = cnt;
        }

        public Building BuildingData
        {
            get { return this.buildingData; }
            set { this.SetProperty(ref this.buildingData, value, "BuildingData"); }
        }

        private bool isNewUnlock;
        public bool IsNewUnlock
        {
            get { return this.isNewUnlock; }
            set { this.SetProperty(ref this.isNewUnlock, value, "IsNewUnlock"); }
        }

        private string count;
        public string Count
        {
            get { return this.count; }
            set { this.SetProperty(ref this.count, value, "Count"); }
        }
    }

    private void Awake()
    {
        // Always go to keep for keep UI, ignore what we pass in
        KeepEntry = GameClient.BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.Castle);
    }

    public void OnEnable()
    {
        GameClient.BuildingModel.Current.GoToBuilding(ReservedDataID.Castle, true);
        // The platform is taken from the keep's GameObject, not from the current selection.
        Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>().SelectedPlatform = KeepEntry.GameObject.GetComponent<Assets.Scripts.Services.City.PlatformBase>();
        this.SlideCamera();
    }

    public void OnDisable()
    {
        var gameCam = GameClient.CameraCollectionService.Current.GetCamera<GameClient.GameCameraDirector>(GameClient.eGameMode.City);
        // Releases the lock that SlideCamera took under the same reason string.
        gameCam.LockCameraControl(CameraLockReason, false);
    }

    private void SlideCamera()
    {
        var platform = KeepEntry.GameObject.GetComponent<Assets.Scripts.Services.City.PlatformBase>();
        var gameCam = GameClient.CameraCollectionService.Current.GetCamera<GameClient.GameCameraDirector>(GameClient.eGameMode.City);
        // Zooms to the platform's focus amount above the camera's minimum free zoom.
        gameCam.AnimationControl.UIFocusAndZoom(platform.UICameraPosition, gameCam.ZoomControl.MinFreeZoom + platform.FocusZoomAmount);
        gameCam.LockCameraControl("KeepRewardIsUp", true);
    }
}
