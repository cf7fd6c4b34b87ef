/*
 * Met while the castle building's level is strictly below the integer in parameters[0]: level 4
 * under "5" is met, and level 5 is not.
 */
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionKeepLevelUnder : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var keepModel = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(GameShared.ReservedDataID.Castle);

            return keepModel.Level < int.Parse(parameters[0]);
        }
    }
}
