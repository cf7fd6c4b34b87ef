using GameShared;
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionQuestRecommended : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var questDid = DataID.GetOrCreate(parameters[0]);

            // Compares with parameters[0]. Returns false when there is no recommended quest.
            var recommendedQuest = QuestModel.Current.CurrentRecommendedQuest;
            return recommendedQuest != null && recommendedQuest.QuestDID == questDid;
        }
    }
}
