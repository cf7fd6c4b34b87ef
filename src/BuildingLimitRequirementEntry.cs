/*
 * Tracks how many buildings of one type exist against a cap tied to castle level. The constructor
 * computes both counts once, formats them as current/max, and marks the requirement met while
 * there is room for another. Navigation goes to the castle.
 */
using GameShared;
using Turbine;


public class BuildingLimitRequirementEntry : BuildingRequirementEntry
{
    protected bool atMaxCount;
    public bool AtMaxCount
    {
        get { return atMaxCount; }
        set { SetProperty(ref atMaxCount, value, "AtMaxValue"); }
    }

    public BuildingLimitRequirementEntry(DataID building)
    {
        BuildingStaticData = StaticDataProvider.Get<BuildingTable>().Get((long)building);

        GameClient.BuildingModel bm = Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>();
        // The lookup receives the current castle level minus one.
        long maxCount = BuildingStaticData.GetBuildingsForCastleLevel(bm.CurrentCastleLevel-1);
        long curCount = bm.GetBuildingCount(building);

        // For example, 2 built with a cap of 5 shows "2/5".
        RequiredValue = string.Format("{0}/{1}", curCount, maxCount);

        // With a cap of 5, a count of 4 is met and a count of 5 is not, which sets AtMaxCount.
        IsMet = curCount < maxCount;
        AtMaxCount = !IsMet;
    }

    protected override void GoToBuilding()
    {
        GameClient.BuildingModel bm = Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>();
        bm.GoToBuilding(ReservedDataID.Castle);
    }
}
