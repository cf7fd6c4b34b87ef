/*
 * Helpers for the march-slot UI. One opens the research details panel for the next unfinished
 * march research. The other reports which step stands between the player and another march,
 * checking conditions in a fixed order.
 */
using GameShared;
using GameShared.Map;
using System.Linq;

namespace GameClient
{
    public static class MarchSlotUtils
    {
        /// <summary>
        /// Throws when every march research is complete, so an incomplete march research must exist
        /// before this is called.
        /// </summary>
        public static void GoToNextMarchSlotResearch()
        {
            ResearchModelEntry researchEntry = ResearchModel.Current.GetIncompleteMarchResearch();

            if (researchEntry == null)
            {
                throw new System.Exception("Error: Tried to show incomplete march researches, but they are all completed.");
            }

            PanelOptions options = new PanelOptions()
            {
                panelType = PanelType.ResearchDetailsPanel,
                ModelInitArg = researchEntry
            };
            PanelViewService.Current.PanelViewStack.PushPanelDeferred(options);
        }

        /// <summary>
        /// Returns true with the first condition that applies. These are, in order: the
        /// MaestersTower at level 0, split by whether the castle already meets the tower's required
        /// level; then an unfinished march research; then an active gathering march. It returns
        /// false with Unavailable only when none of them applies.
        /// </summary>
        public static bool IsAdditionalMarchesAvailable(out MarchOwnership availability)
        {
            BuildingModelEntry maestersBuildingModel = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.MaestersTower);

            if (maestersBuildingModel.Level <= 0)
            {
                Building maestersDef = StaticDataProvider.Get<BuildingTable>().Get(ReservedDataID.MaestersTower);
                
                int requiredKeepLevel = maestersDef.InitialRequiredCastleLevel;
                BuildingModelEntry keepModel = BuildingModel.Current.BuildingEntryForDID(ReservedDataID.Castle);

                
                // Example: a tower that requires castle level 5, with the castle at level 3, gives
                // RequiresKeepLevel. At level 5 or above it gives RequiresMaester.
                if (keepModel.Level >= requiredKeepLevel)
                {
                    availability = MarchOwnership.RequiresMaester;
                    return true;
                }
                else
                {
                    availability = MarchOwnership.RequiresKeepLevel;
                    return true;
                }
            }
            
            if (ResearchModel.Current.GetIncompleteMarchResearch() != null)
            {
                availability = MarchOwnership.RequiresResearch;
                return true;
            }

            if (MyMarchesCache.Current.MyActiveMarches.Any(x => x.marchDef == MarchServiceClient.Constants.GATHERING_MARCH_DEF_NAME))
            {
                availability = MarchOwnership.CurrentlyGathering;
                return true;
            }
            availability = MarchOwnership.Unavailable;
            return false;
        }
    }
}
