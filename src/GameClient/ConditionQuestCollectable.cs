/*
 * Met when the quest entry for parameters[0] is claimable; QuestModel fetches or creates that
 * entry for the data ID.
 */
using GameShared;
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionQuestCollectable : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var questDid = DataID.GetOrCreate(parameters[0]);

            var questModelEntry = QuestModel.Current.GetOrCreateQuestEntry(questDid);

            return questModelEntry.IsClaimable;
        }
    }
}
