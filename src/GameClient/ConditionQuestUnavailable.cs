/*
 * Met when the quest named by parameters[0] has not been bestowed; it consults no other quest
 * state.
 */
using GameShared.ClientLogic;
using GameShared;

namespace GameClient
{
    internal class ConditionQuestUnavailable : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var questDid = DataID.GetOrCreate(parameters[0]);

            return !QuestModel.Current.IsBestowed(questDid);
        }
    }
}
