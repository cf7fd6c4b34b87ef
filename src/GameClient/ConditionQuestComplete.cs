using GameShared;
using GameShared.ClientLogic;

namespace GameClient
{
    /// <summary>
    /// Condition with no members shown.
    /// </summary>
    internal class ConditionQuestComplete : IClientConditionLogic
    {
        /// <summary>
        /// Met when the quest named by parameters[0] has reached its target.
        /// </summary>
        public bool MeetsCondition(string[] parameters)
        {
            var questDid = DataID.GetOrCreate(parameters[0]);

            var questModelEntry = QuestModel.Current.GetOrCreateQuestEntry(questDid);

            return questModelEntry.CurrentValue >= questModelEntry.TargetValue;
        }
    }
}
