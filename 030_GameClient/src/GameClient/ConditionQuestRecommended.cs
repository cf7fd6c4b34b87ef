using GameShared;
using GameShared.ClientLogic;

namespace GameClient
{
    internal class ConditionQuestRecommended : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var questDid = DataID.GetOrCreate(parameters[0]);

            // Compares with parameters[0]. There is no null check on the recommended quest here.
            return QuestModel.Current.CurrentRecommendedQuest.QuestDID == questDid;
        }
    }
}
