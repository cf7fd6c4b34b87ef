/*
 * Client condition that compares the Castle building's level with parameters[0] for exact
 * equality.
 */
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionKeepLevelEqual : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // int.Parse throws a FormatException when parameters[0] is not an integer.
            var keepModel = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(GameShared.ReservedDataID.Castle);

            // Passes only at exactly the level in parameters[0].
            return keepModel.Level == int.Parse(parameters[0]);
        }
    }
}
