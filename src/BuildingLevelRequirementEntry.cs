/*
 * Tracks whether a required building has reached a target level. Setting BuildingReq looks up the
 * building's static data and the player's highest-level instance of it. The requirement is met
 * when that instance's level is at least the target, and RequiredValue shows the target through
 * the localized LEVEL template. A null requirement clears all derived fields.
 */
using GameShared;
using Turbine;

public class BuildingLevelRequirementEntry : BuildingRequirementEntry
{
    protected BuildingRequirement buildingReq = null;
    public BuildingRequirement BuildingReq
    {
        get { return buildingReq; }
        set
        {
            SetProperty(ref buildingReq, value, "BuildingReq");

            if (BuildingReq == null)
            {
                BuildingStaticData = null;
                ReqModelEntry = null;
                IsMet = false;
                RequiredValue = string.Empty;
                {
                    return;
                }
            }

            BuildingStaticData = StaticDataProvider.Get<BuildingTable>().Get((long)BuildingReq.Building);
            // The highest-level instance is used, so one qualifying building is enough; owning
            // none makes the requirement unmet.
            ReqModelEntry = Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>().GetHighestLevelModelEntryForBuildingDID(BuildingReq.Building);

            if (ReqModelEntry == null)
            {
                IsMet = false;
            }
            else
            {
                // For example, a target of 3 is met by a building at level 3 or above.
                IsMet = ReqModelEntry.Level >= BuildingReq.TargetLevel;
            }

            RequiredValue = string.Format(GameClient.LocalizationService.Current.Get("LEVEL"), BuildingReq.TargetLevel);
        }
    }

    protected override void GoToBuilding()
    {
        GameClient.BuildingModel bm = Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>();
        // This reads BuildingReq, so it needs a non-null requirement.
        bm.GoToBuilding(BuildingReq.Building);
    }
}
