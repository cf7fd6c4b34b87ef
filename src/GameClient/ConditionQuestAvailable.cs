/*
 * Met when the quest in parameters[0] is the recommended quest, appears in the ordered quest list,
 * or is bestowed. With no recommended quest it is never met, even for a bestowed quest.
 */
using System.Linq;
using GameShared.ClientLogic;
using GameShared;

namespace GameClient
{
    internal class ConditionQuestAvailable : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            var questDid = DataID.GetOrCreate(parameters[0]);

            if (QuestModel.Current.CurrentRecommendedQuest == null)
            {
                return false;
            }

            return QuestModel.Current.CurrentRecommendedQuest.QuestDID == questDid ||
                    QuestModel.Current.OrderedQuestList.Any(x => x.QuestDID == questDid) ||
                    QuestModel.Current.IsBestowed(questDid);

        }
    }
}
