using GameShared;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Check to see if the quest being required is the recommended one.
    /// </summary>
    class ConditionQuestRecommended : ITutorialConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // This compares data ids, so parameters[0] must resolve to the same DataID as the
            // recommended quest.
            return QuestModel.Current.CurrentRecommendedQuest.QuestDID == DataID.GetOrCreate(parameters[0]);
        }
    }
}
