/*
 * Tutorial condition that is true when the castle's level is strictly below the integer in
 * parameters[0].
 */
using GameShared;

namespace GameClient.Tutorial
{
    class ConditionKeepLevelUnder : ITutorialConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var entry = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.Castle);

            // With parameters[0] = "5", for example, a level-4 castle passes and a level-5 castle
            // does not.
            return (entry.Level < int.Parse(parameters[0]));
        }
    }
}
