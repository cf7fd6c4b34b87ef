/*
 * Tutorial condition that is true when the castle's level equals the integer in parameters[0].
 */
using GameShared;

namespace GameClient.Tutorial
{
    class ConditionKeepLevelEqual : ITutorialConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // GetOrCreate means a castle entry is always available for the comparison.
            var entry = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.Castle);

            return (entry.Level == int.Parse(parameters[0]));
        }
    }
}
