/*
 * Tutorial condition that is true while the player has not reached the maximum march count.
 */
using GameShared;

namespace GameClient.Tutorial
{
    class ConditionMarchesAvailable : ITutorialConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            return (!MyMarchesCache.Current.AtMaxMarchCount());
        }
    }
}
