/*
 * Client condition that checks the Castle building's level against a threshold read from
 * parameters[0].
 */
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionKeepLevelAtLeast : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // Fetches the Castle entry, creating it if it is absent.
            var keepModel = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(GameShared.ReservedDataID.Castle);

            // Inclusive: "5" passes at level 5 and above.
            return keepModel.Level >= int.Parse(parameters[0]);
        }
    }
}
