/*
 * Met whenever the player's march cache does not report being at its maximum march count.
 */
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionMarchesAvailable : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            return !MyMarchesCache.Current.AtMaxMarchCount();
        }
    }
}
