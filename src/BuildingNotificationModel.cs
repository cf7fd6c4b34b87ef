using GameClient;
using GameShared;

/// <summary>
/// Notice of a building finished (its new level and the power it brings) or demolished (the
/// power it took with it).
/// </summary>
public class BuildingNotificationModel : GameClient.NotificationModel, IPowerNotificationModel
{
    public BuildingNotificationModel(BuildingModelEntry entry)
    {
        LocalizationService local = LocalizationService.Current;
        Building building = entry.BuildingStaticData;
        TitleText = local.Get("BUILDING_COMPLETED");
        DescText = string.Format("{0} {1}", local.Get(building.Name), entry.Level);

        // Building levels start at 1 and the power progression is read by level; the gain is the
        // new level's power minus the previous level's.
        long newPower = building.GetProgressionValueForBuildingLevel<long>(building.Power, entry.Level);
        long oldPower = entry.Level >= 2 ? building.GetProgressionValueForBuildingLevel<long>(building.Power, entry.Level - 1) : 0;
        PowerChanged = newPower - oldPower;
    }

    public BuildingNotificationModel(long powerLost, string buildingName)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("BUILDING_DEMOLISHED");
        DescText = local.Get(buildingName);
        PowerChanged = -powerLost;
    }

    public long PowerChanged { get; set; }
}
