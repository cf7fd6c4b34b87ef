using GameShared;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Checks to see whether the specified quest is collectable.
    /// </summary>
    class ConditionQuestCollectable : ITutorialConditionLogic
    {
        /// <summary>
        /// parameters[0] is the quest data id name.
        /// </summary>
        public bool MeetsCondition(string[] parameters)
        {
            DataID questDataID = DataID.GetOrCreate(parameters[0]);

            // GetOrCreate means an unknown quest id gets an entry rather than an error.
            return QuestModel.Current.GetOrCreateQuestEntry(questDataID).IsClaimable;
        }
    }
}
